using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace Ralbevel
{
	/// <summary>
	/// A first-in first-out queue kept in a file, one JSON item a line, so that what is not
	/// dequeued outlives the process. Each call reads the file, so queues on one file agree.
	/// </summary>
	public class DiskCachedQueue<T>
	{
		// Uploads dequeue on another thread.
		private static readonly object fileLock = new object();
		private readonly String path;
		private readonly long maxBytes;

		public DiskCachedQueue(String path, long maxBytes)
		{
			this.path = path;
			this.maxBytes = maxBytes;
		}

		public int Count
		{
			get { return ReadLines().Length; }
		}

		/// <summary>
		/// Adds the item at the end; false, and nothing stored, when the file would pass the limit.
		/// </summary>
		public bool TryEnqueue(T item)
		{
			var line = JsonSerializer.Serialize(item) + "\n";
			lock (fileLock)
			{
				var size = File.Exists(path) ? new FileInfo(path).Length : 0;
				if (size + Encoding.UTF8.GetByteCount(line) > maxBytes)
				{
					return false;
				}
				File.AppendAllText(path, line);
				return true;
			}
		}

		/// <summary>
		/// Removes the oldest item; false when there is none.
		/// </summary>
		public bool TryDequeue()
		{
			lock (fileLock)
			{
				var lines = ReadLines();
				if (lines.Length == 0)
				{
					return false;
				}
				File.WriteAllLines(path, lines.Skip(1));
				return true;
			}
		}

		/// <summary>
		/// The items, oldest first.
		/// </summary>
		public T[] ToArray()
		{
			return ReadLines().Select(line => JsonSerializer.Deserialize<T>(line)).ToArray();
		}

		public void Clear()
		{
			lock (fileLock)
			{
				File.Delete(path);
			}
		}

		private String[] ReadLines()
		{
			lock (fileLock)
			{
				return File.Exists(path) ? File.ReadAllLines(path) : new String[0];
			}
		}
	}
}
