/*
 * Looks up game metadata from the TheGamesDB web API and fills an IGamesDBMetadata with box art,
 * release date, developer and genres. Initialize has to run first: it loads the API key and builds
 * id-to-name tables for genres and developers. It uses JSON files cached in the repository folder
 * and downloads fresh ones when the cache is missing or stale. RetrieveMetadata cleans the title,
 * makes one search request and hands the response stream to processGameJsonMetadata. That method
 * picks the exact title match and resolves genre and developer ids through the tables built by
 * Initialize.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using System.Security;
using System.Text.RegularExpressions;
using SOLRATRA.NetTools;
using SOLRATRA.NetTools.Factories;
using SOLRATRA.NetTools.Helpers;
using SOLRATRA.NetTools.Classes;
using GameLibrary.Common;
using GameLibrary.Common.Classes;

namespace GameLibrary.Domain.Classes
{
    public class GamesDBMetadataScrapper : IGamesDBMetadataScrapper
    {
        private static readonly ILogger logger = LoggerFactory.LoggerInstance;
        /// <summary>
        /// The TheGamesDB API address, from the TheGamesDBApiUrl setting when it is there.
        /// </summary>
        private static readonly string apiUrl = ConfigurationManager.AppSettings["TheGamesDBApiUrl"] ?? "https://api.thegamesdb.net/v1/";

        /// <summary>
        /// Genre entries read from Genres.json; each entry's Name is a genre id and its Value holds
        /// a "name" field. It stays null if loading failed, and the lookups below then find
        /// nothing.
        /// </summary>
        private System.Collections.Generic.List<dynamic> genreList;
        /// <summary>
        /// Developer entries in the same id-keyed shape as genreList, read from Developers.json.
        /// </summary>
        private System.Collections.Generic.List<dynamic> developerList;
        /// <summary>
        /// Made read-only after loading and turned back into text only when a request URL is
        /// formatted.
        /// </summary>
        private SecureString apiKey;

        /// <summary>
        /// Each field is loaded only while it is still null, so calling this again reuses what is
        /// already loaded. Every step has its own try, so a failure in one step still lets the
        /// others run.
        /// </summary>
        public void Initialize(string repositoryPath)
        {
            try
            {
                if (this.apiKey == null)
                {
                    this.apiKey = APIKeyHelper.GetKeyFromResource("GameLibrary.Domain.TheGameDBKey.cfg");
                    this.apiKey?.MakeReadOnly();
                }
            }
            catch (System.Exception ex)
            {
                logger?.WriteError("GamesDBMetadataScrapper.Initialize Error loading apikey", null, ex.ToString());
            }

            try
            {
                dynamic genresData;

                // The API key is loaded first because retrieveJson needs it whenever a cached file
                // is missing or stale.
                if (genreList == null && retrieveJson("Genres", repositoryPath, out genresData))
                {
                    this.genreList = new System.Collections.Generic.List<dynamic>(genresData["genres"]);
                }
            }
            catch { }

            try
            {
                dynamic developersData;

                if (developerList == null && retrieveJson("Developers", repositoryPath, out developersData))
                {
                    this.developerList = new System.Collections.Generic.List<dynamic>(developersData["developers"]);
                }
            }
            catch { }
        }

        /// <summary>
        /// Any exception outside retrieveGamesDBMetadata's own handling gives null instead of a
        /// result with Error status. For example, a null title makes Regex.Replace throw.
        /// </summary>
        public IGamesDBMetadata RetrieveMetadata(string title)
        {
            try
            {
                return retrieveGamesDBMetadata(title);
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gives the "data" part of a cached or freshly downloaded response. For apiMethod "Genres"
        /// the cache file is repositoryPath\Genres.json.
        /// </summary>
        private bool retrieveJson(string apiMethod, string repositoryPath, out dynamic jsonData)
        {
            string cachedJsonfile = Path.Combine(repositoryPath, apiMethod + ".json");

            jsonData = null;

            if (loadJsonFile(cachedJsonfile, out dynamic json))
            {
                logger?.WriteLine("GamesDBMetadataScrapper.loadJsonFile using cached file: " + cachedJsonfile);
                jsonData = json["data"];
                return true;
            }

            // Without a key no download is tried, so an expired cache with no key gives false.
            if (apiKey == null)
            {
                return false;
            }

            // The key is put in through the {0} placeholder only when the request is made, so the
            // logged URL shows the placeholder rather than the key.
            string downloadURL = apiUrl + apiMethod + "?apikey={0}";
            logger?.WriteLine("GamesDBMetadataScrapper.loadJsonFile downloading " + downloadURL + " through API");

            try
            {
                using (WebDownload webClient = new WebDownload(15000))
                {
                    IWebProxy proxy = WebRequest.GetSystemWebProxy();
                    proxy.Credentials = CredentialCache.DefaultCredentials;
                    webClient.Proxy = proxy;
                    // The download writes over the cache file itself, so the read below goes
                    // through the same checks as a cached file.
                    webClient.DownloadFile(string.Format(downloadURL, apiKey.ConvertToString()), cachedJsonfile);
                }
            }
            catch (WebException ex)
            {
                logger?.WriteError("GamesDBMetadataScrapper.retrieveJson Error opening: " + downloadURL, null, ex.ToString());
                return false;
            }
            catch (Exception ex)
            {
                logger?.WriteError("GamesDBMetadataScrapper.retrieveJson Error:", null, ex.ToString());
                return false;
            }

            // A file written just now passes the 24-hour check. A reply whose code is not 200 is
            // rejected here, and the file it left behind is rejected again on the next call, which
            // downloads it once more.
            if (loadJsonFile(cachedJsonfile, out json))
            {
                jsonData = json["data"];
                return true;
            }

            return false;
        }

        /// <summary>
        /// A file counts only when it exists, was written within the last 24 hours and parses to
        /// JSON whose "code" is 200. A parse error is logged and gives false.
        /// </summary>
        private bool loadJsonFile(string filePath, out dynamic json)
        {
            json = null;

            if (File.Exists(filePath))
            {
                if (File.GetLastWriteTime(filePath) >= DateTime.Now.AddHours(-24))
                {
                    try
                    {
                        dynamic ret = JsonConvert.DeserializeObject<dynamic>(File.ReadAllText(filePath));

                        if (ret["code"] == 200)
                        {
                            json = ret;
                            return true;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        logger?.WriteError("GamesDBMetadataScrapper.loadJsonFile Error loading cached file", null, ex.ToString());
                    }
                }
            }

            return false;
        }

        private IGamesDBMetadata retrieveGamesDBMetadata(string title)
        {
            GamesDBMetadata gamesDBMetadata = new GamesDBMetadata();

            // Example: "Portal - Demo" becomes "Portal " here and "Portal" after the trim.
            title = Regex.Replace(title, @"(\-\s+)?Demo", "", RegexOptions.IgnoreCase);             //remove word 'Demo' from title
            // This keeps only letters, digits, underscores, spaces and the characters - . _ : ',
            // so "Halo™!" becomes "Halo".
            title = Regex.Replace(title, @"[^\w\d\s\-\._:']", "");                                  //remove special symbols from title
            title = title.Trim();

            // The cleaned title is URL-encoded. The key placeholder is filled in when the stream
            // is opened.
            string downloadURL = apiUrl + "Games/ByGameName?apikey={0}&name=" +
                                 System.Web.HttpUtility.UrlEncode(title) +
                                 "&fields=genres&filter%5Bplatform%5D=1&include=boxart";

            try
            {
                using (WebDownload webClient = new WebDownload(15000))
                {
                    IWebProxy proxy = WebRequest.GetSystemWebProxy();
                    proxy.Credentials = CredentialCache.DefaultCredentials;
                    webClient.Proxy = proxy;

                    using (Stream stream = webClient.OpenRead(string.Format(downloadURL, apiKey.ConvertToString())))
                    {
                        processGameJsonMetadata(title, stream, gamesDBMetadata);

                        if (stream != null)
                        {
                            stream.Close();
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                logger?.WriteError("GamesDBMetadataScrapper.retrieveGamesDBMetadata Error opening: " + downloadURL, null, ex.ToString());
                // Web and other failures are logged and marked Error on the returned object, so
                // callers still get a result instead of null.
                gamesDBMetadata.Status = Common.Enums.MetadataStatus.Error;
            }
            catch (Exception ex)
            {
                logger?.WriteError("GamesDBMetadataScrapper.retrieveGamesDBMetadata Error:", null, ex.ToString());
                gamesDBMetadata.Status = Common.Enums.MetadataStatus.Error;
            }

            return gamesDBMetadata;
        }

        /// <summary>
        /// The result starts as Success. It becomes FanArt when a front cover is found and Error on
        /// any exception. If no game title matches, it stays Success with no fields set.
        /// </summary>
        private bool processGameJsonMetadata(string title, Stream stream, IGamesDBMetadata gamesDBData)
        {
            gamesDBData.Status = Common.Enums.MetadataStatus.Success;

            try
            {
                string strStream;

                using (StreamReader reader = new StreamReader(stream))
                {
                    strStream = reader.ReadToEnd();
                }

                if (!String.IsNullOrEmpty(strStream))
                {
                    dynamic data = JsonConvert.DeserializeObject<dynamic>(strStream);

                    if (data["code"] == 200)
                    {
                        if (data["data"] != null && data["data"]["games"] != null)
                        {
                            System.Collections.Generic.List<dynamic> games = new System.Collections.Generic.List<dynamic>(data["data"]["games"]);

                            // Only a whole-title match, ignoring case, counts. A search that
                            // returns only near matches fills nothing.
                            dynamic game = games.FirstOrDefault(x => String.Compare(x["game_title"].ToString(), title, StringComparison.InvariantCultureIgnoreCase) == 0);

                            if (game != null)
                            {
                                string boxartUrl = null;

                                if (data["include"] != null && data["include"]["boxart"] != null)
                                {
                                    dynamic boxart = data["include"]["boxart"];

                                    if (boxart["base_url"] != null)
                                    {
                                        // The thumb base URL has to be present, because without it
                                        // no cover filename is used.
                                        boxartUrl = boxart["base_url"]["thumb"].ToString();
                                    }

                                    if (!String.IsNullOrEmpty(boxartUrl) && boxart["data"] != null)
                                    {
                                        // Box art entries are grouped under the game id as the
                                        // property name, so the game's id picks its group.
                                        dynamic gameBoxart = new System.Collections.Generic.List<dynamic>(boxart["data"]).FirstOrDefault(x => x.Name.ToString() == game["id"].ToString());

                                        if (gameBoxart != null)
                                        {
                                            dynamic _boxart = new System.Collections.Generic.List<dynamic>(gameBoxart.Value).FirstOrDefault(y => y["side"] == "front");

                                            if (_boxart != null && _boxart["filename"] != null)
                                            {
                                                // The cover URL is the thumb base URL followed by
                                                // the filename of the first image whose side is
                                                // "front".
                                                gamesDBData.FanArtUrl = boxartUrl + _boxart["filename"];

                                                gamesDBData.Status = Common.Enums.MetadataStatus.FanArt;
                                            }
                                        }
                                    }
                                }

                                if (game["release_date"] != null)
                                {
                                    DateTime parsed;

                                    // A date that cannot be parsed leaves ReleasedDate as it was.
                                    if (DateTime.TryParse(game["release_date"].ToString(), out parsed))
                                    {
                                        gamesDBData.ReleasedDate = parsed;
                                    }
                                }

                                System.Collections.Generic.List<dynamic> developers = new System.Collections.Generic.List<dynamic>(game["developers"]);

                                if (developers.Count > 0)
                                {
                                    // Only the first developer id is looked up. An id not in
                                    // developerList leaves Developer unset.
                                    dynamic _developer = developerList?.FirstOrDefault(x => x.Name == developers.First().ToString());

                                    if (_developer != null)
                                    {
                                        gamesDBData.Developer = _developer.Value["name"].ToString();
                                    }
                                }

                                System.Collections.Generic.List<dynamic> genres = new System.Collections.Generic.List<dynamic>(game["genres"]);

                                if (genres.Count > 0)
                                {
                                    System.Collections.Generic.List<String> genresTxt = new System.Collections.Generic.List<string>();

                                    foreach (dynamic _genre in genres)
                                    {
                                        // Ids missing from genreList are skipped. If none resolve,
                                        // Genre ends up as an empty string.
                                        dynamic _genreTxt = genreList?.FirstOrDefault(x => x.Name == _genre.ToString());

                                        if (_genreTxt != null)
                                        {
                                            genresTxt.Add(_genreTxt.Value["name"].ToString());
                                        }
                                    }

                                    // Example: genre ids that map to "Action" and "Adventure" give
                                    // "Action - Adventure".
                                    gamesDBData.Genre = String.Join(" - ", genresTxt);
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                logger?.WriteError("GamesDBMetadataScrapper.processGameJsonMetadata Error:", null, ex.ToString());
                gamesDBData.Status = Common.Enums.MetadataStatus.Error;
                return false;
            }

            return true;
        }
    }
}
