/*
 * Initialize takes the repository path; RetrieveMetadata then looks up metadata by title.
 */
using GameLibrary.Common;

namespace GameLibrary.Domain
{
    public interface IGamesDBMetadataScrapper
    {
        void Initialize(string repositoryPath);
        IGamesDBMetadata RetrieveMetadata(string title);
    }
}
