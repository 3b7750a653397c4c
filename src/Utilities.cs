/*
 * Maps a file name to a MIME content type by its extension, and falls back to
 * application/octet-stream when the extension is not in the table.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using ORiN2.ManagedCaoProvBase;
using ORiN2_NG;

namespace CaoProv.Redmine.Issues
{
	internal static class Utilities
	{
		private const string UNKNOWN_CONTENT_TYPE = "application/octet-stream";
		/// <summary>
		/// Keys are lowercase and include the leading dot, which matches the form GetContentType
		/// builds before looking them up.
		/// </summary>
		private static Dictionary<string, string> _contentTypes = new Dictionary<string, string>
		{
			{ ".txt", "text/plain" }
			, { ".csv",  "text/csv" }
			, { ".tsv",  "text/tsv" }
			, { ".doc", "application/msword" }
			, { ".xls", "application/vnd.ms-excel" }
			, { ".ppt", "application/vnd.ms-powerpoint" }
			, { ".pdf", "application/pdf" }
			, { ".xdw", "application/vnd.fujixerox.docuworks" }
			, { ".html", "text/html" }
			, { ".htm", "text/html" }
			, { ".css", "text/css" }
			, { ".js", "text/javascript" }
			, { ".hdml", "text/x-hdml" }
			, { ".jpg", "image/jpeg" }
			, { ".jpeg", "image/jpeg" }
			, { ".png", "image/png" }
			, { ".gif", "image/gif" }
			, { ".bmp", "image/bmp" }
			, { ".ai", "application/postscript" }
			, { ".mp3", "audio/mpeg" }
			, { ".m4a", "audio/mp4" }
			, { ".wav", "audio/x-wav" }
			, { ".mid", "audio/midi" }
			, { ".midi", "audio/midi" }
			, { ".mmf", "application/x-smaf" }
			, { ".mpg", "video/mpeg" }
			, { ".mpeg", "video/mpeg" }
			, { ".wmv", "video/x-ms-wmv" }
			, { ".swf", "application/x-shockwave-flash" }
			, { ".3g2", "video/3gpp2" }
			, { ".zip", "application/zip" }
			, { ".lha", "application/x-lzh" }
			, { ".lzh", "application/x-lzh" }
			, { ".tar", "application/x-tar" }
			, { ".tgz", "application/x-tar" }
			, { ".exe", "application/octet-stream" }
		};
		public static string GetContentType(string filename)
		{
			// The extension keeps its dot and is lowercased, so Report.PDF looks up .pdf and gets
			// application/pdf. A name without an extension gives an empty string, which is not a
			// key, so the default is returned; a null filename makes ToLower throw.
			string ext = Path.GetExtension(filename).ToLower();
			if (_contentTypes.ContainsKey(ext))
			{
				return _contentTypes[ext];
			}
			return UNKNOWN_CONTENT_TYPE;
		}
	}
}
