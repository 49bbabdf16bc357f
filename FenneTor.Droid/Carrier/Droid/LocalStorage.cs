/*
 * Stores text and stream data as files under the device's MyDocuments folder, and keeps a user
 * name and id in the Xamarin.Forms application properties. The assembly attribute registers the
 * class with DependencyService as the ILocalStorage implementation. Every file method joins the
 * given filename onto that folder, through CreatePathToFile or inline. Only the two async save
 * methods share the semaphore, so one of them writes at a time per instance. Loads and the
 * synchronous methods do not take it.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using FenneTor;
using Xamarin.Forms;

[assembly: Dependency(typeof(Carrier.Droid.LocalStorage))]
namespace Carrier.Droid
{
	public class LocalStorage : ILocalStorage
	{
		/// <summary>
		/// An initial count of 1 makes this a lock for the async saves, and WaitAsync lets a caller
		/// wait across an await, which a lock statement does not allow.
		/// </summary>
		private SemaphoreSlim semaphore = new SemaphoreSlim(1);
		/// <summary>
		/// Root folder for every file this class touches; a filename holding subfolder parts is
		/// combined onto it as given.
		/// </summary>
		public static string DocumentsPath
		{
			get
			{
				return System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
			}
		}
		

		public async Task SaveAsync(string filename, string data)
		{
			await semaphore.WaitAsync();
			try
			{
				string filePath = CreatePathToFile(filename);

				// CreateText overwrites any existing file and throws if a folder in the path does not
				// exist; the semaphore is released all the same.
				using (StreamWriter sw = File.CreateText(filePath))
				{
					await sw.WriteAsync(data);
				}
			}
			finally
			{
				semaphore.Release();
			}
		}

		/// <summary>
		/// Reads the whole file as text, and File.OpenText throws if the file is missing; it does
		/// not wait on the semaphore used by the saves.
		/// </summary>
		public async Task<string> LoadAsync(string filename)
		{
			string filePath = CreatePathToFile(filename);
			string data = "";
			using (StreamReader sr = File.OpenText(filePath))
			{
				data = await sr.ReadToEndAsync();
			}
			return data;
		}

		public async Task SaveAsync(string filename, string contentType, MemoryStream stream)
		{
			string filePath = System.IO.Path.Combine(System.Environment.GetFolderPath(
			   System.Environment.SpecialFolder.MyDocuments), filename);
			await semaphore.WaitAsync();
			try
			{
				using (var fileStream = File.Open(filePath, FileMode.Create))
				{
					// Rewinds first, since a caller that just wrote 100 bytes leaves Position at
					// 100 and the copy would then write nothing.
					stream.Position = 0;
					await stream.CopyToAsync(fileStream);
					fileStream.Flush();
					fileStream.Close();
				}
			}
			finally
			{
				semaphore.Release();
			}
		}

		/// <summary>
		/// Synchronous form of SaveAsync without the semaphore; File.CreateText replaces any
		/// existing content.
		/// </summary>
		public void Save(string filename, string data)
		{
			string filePath = CreatePathToFile(filename);

			using (StreamWriter sw = File.CreateText(filePath))
			{
				sw.Write(data);
			}
		}

		public string Load(string filename)
		{
			string filePath = CreatePathToFile(filename);
			using (StreamReader sr = File.OpenText(filePath))
			{
				return sr.ReadToEnd();
			}
		}

		public void SaveStream(string filename, string contentType, MemoryStream stream)
		{
			string filePath = System.IO.Path.Combine(System.Environment.GetFolderPath(
			   System.Environment.SpecialFolder.MyDocuments), filename);
			using (var fileStream = File.Open(filePath, FileMode.Create))
			{
				stream.Position = 0;
				stream.CopyTo(fileStream);
				fileStream.Flush();
				fileStream.Close();
			}
		}

		public bool FileExists(string filename)
		{
			return File.Exists(CreatePathToFile(filename));
		}
		public void DeleteFile(string filename)
		{
			File.Delete(CreatePathToFile(filename));
		}

		private static string CreatePathToFile(string filename)
		{
			return Path.Combine(DocumentsPath, filename);
		}

		/// <summary>
		/// FileMode.Create truncates an existing file, so shorter JSON leaves no trailing bytes
		/// from an earlier, longer write.
		/// </summary>
		public void Write(string json, string filename)
		{
			string path = System.Environment.GetFolderPath(
			   System.Environment.SpecialFolder.MyDocuments);
			string filePath = System.IO.Path.Combine(path, filename);
			using (var fileStream = File.Open(filePath, FileMode.Create, FileAccess.Write))
			{
				using (var sw = new StreamWriter(fileStream))
				{
					sw.Write(json);
				}
			}
		}

		/// <summary>
		/// FileMode.Open throws when the file is missing, so callers can check FileExists first.
		/// </summary>
		public string Read(string filename)
		{
			string path = System.Environment.GetFolderPath(
			   System.Environment.SpecialFolder.MyDocuments);
			string filePath = System.IO.Path.Combine(path, filename);
			using (var fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read))
			{
				using (var sr = new StreamReader(fileStream))
				{
					return sr.ReadToEnd();
				}
			}
		}

		/// <summary>
		/// The name goes under the fixed key "username" and the id under a key equal to itself, so
		/// LoadUserToken returns it only when given that same id. SavePropertiesAsync is not
		/// awaited, so this can return before the properties are persisted.
		/// </summary>
		public void SaveCredentials(string userName, string uniqueID)
		{
			Xamarin.Forms.Application.Current.Properties["username"] = userName;
			Xamarin.Forms.Application.Current.Properties[uniqueID] = uniqueID;
			Xamarin.Forms.Application.Current.SavePropertiesAsync();
		}

		/// <summary>
		/// Returns null both for a null id and for an id never saved.
		/// </summary>
		public string LoadUserToken(string uniqueId = null)
		{
			
			if (uniqueId != null && Application.Current.Properties.ContainsKey(uniqueId)) {
				return (string)Application.Current.Properties[uniqueId];
			}
            else { 
			 return null; 
			}
		}

		/// <summary>
		/// Returns an empty string, not null, when no name was saved.
		/// </summary>
		public string LoadUserName()
		{
			if (Application.Current.Properties.ContainsKey("username"))
			{
				return (string)Application.Current.Properties["username"];
			}
			else
			{
				return string.Empty;
			}
		}
	}
}
