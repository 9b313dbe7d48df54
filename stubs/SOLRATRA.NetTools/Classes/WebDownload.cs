// Stand-in for the maker's NetTools library: a WebClient whose requests time out.
using System;
using System.Net;

namespace SOLRATRA.NetTools.Classes
{
    public class WebDownload : WebClient
    {
        private readonly int timeout;

        /// <param name="timeout">The request time-out in milliseconds.</param>
        public WebDownload(int timeout)
        {
            this.timeout = timeout;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            if (request != null)
            {
                request.Timeout = timeout;
            }
            return request;
        }
    }
}
