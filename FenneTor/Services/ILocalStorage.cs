/*
 * Platform file storage that AppManager obtains through DependencyService. It saves and loads text
 * by file name in async and blocking forms, saves streams with a content type, checks for and
 * deletes files, and keeps a user name and token.
 */
using System.IO;
using System.Threading.Tasks;

namespace FenneTor
{
    public interface ILocalStorage
    {
        Task SaveAsync(string filename, string data);
        Task<string> LoadAsync(string filename);
        Task SaveAsync(string filename, string contentType, MemoryStream stream);
        void Save(string filename, string data);
        string Load(string filename);
        void SaveStream(string filename, string contentType, MemoryStream stream);
        bool FileExists(string filename);
        void DeleteFile(string filename);
        void Write(string json, string filename);
        string Read(string filename);
        void SaveCredentials(string userName, string uniqueID);
        string LoadUserToken(string uniqueId = null);
        string LoadUserName();
    }
}
