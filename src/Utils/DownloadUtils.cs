using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;

using Launcher.Exceptions;

namespace Launcher.Utils
{
	public static class DownloadUtils
	{
		/// <summary>
		/// With --no-proxy every request goes direct.
		/// </summary>
		private static readonly HttpClient Client = new HttpClient(new HttpClientHandler { UseProxy = !Arguments.Instance.NoProxy });

		/// <summary>
		/// Reads the JSON body as a [DataContract] T. An error status or an unreachable address
		/// throws WebException, a body that is not a T throws InvalidDataContractException.
		/// </summary>
		public static async Task<T> GetAsObjectAsync<T>(string url)
		{
			byte[] body;
			try
			{
				using HttpResponseMessage response = await Client.GetAsync(url);
				if (!response.IsSuccessStatusCode)
					throw new WebException($"{url}: {(int)response.StatusCode} {response.StatusCode}", WebExceptionStatus.ProtocolError);

				body = await response.Content.ReadAsByteArrayAsync();
			}
			catch (System.Net.Http.HttpRequestException ex)
			{
				throw new WebException(ex.Message, ex);
			}

			try
			{
				using var stream = new MemoryStream(body);
				return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream)!;
			}
			catch (SerializationException ex)
			{
				throw new InvalidDataContractException(ex.Message, ex);
			}
		}

		/// <summary>
		/// Streams the body to path, creating its folder, and calls progress with the total length
		/// (-1 when unknown) and the bytes so far. On failure error gets the exception and the
		/// result is false; an exception that error throws goes on to the caller. A drive without
		/// room for the length gives DiskSpaceNotEnoughException.
		/// </summary>
		public static async Task<bool> GetToPathAsync(string url, string path, Action<long, long> progress, Action<Exception> error)
		{
			try
			{
				using HttpResponseMessage response = await Client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
				response.EnsureSuccessStatusCode();
				long totalLength = response.Content.Headers.ContentLength ?? -1;

				string fullPath = Path.GetFullPath(path);
				Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);
				if (totalLength != -1 && new DriveInfo(Path.GetPathRoot(fullPath)!).AvailableFreeSpace < totalLength)
					throw new DiskSpaceNotEnoughException(path);

				await using Stream source = await response.Content.ReadAsStreamAsync();
				await using FileStream target = new FileStream(fullPath, FileMode.Create, FileAccess.Write);
				byte[] buffer = new byte[81920];
				long downloaded = 0;
				int read;
				while ((read = await source.ReadAsync(buffer)) > 0)
				{
					await target.WriteAsync(buffer.AsMemory(0, read));
					downloaded += read;
					progress(totalLength, downloaded);
				}

				return true;
			}
			catch (Exception ex)
			{
				error(ex);
				return false;
			}
		}
	}
}
