/*
 * Parses a multipart request body into one JSON action and any number of uploaded files. The whole
 * stream is read into bytes and turned into a one-char-per-byte string. The first line is taken as
 * the boundary, the string is split on it, and each section is classified by regex. Success
 * becomes true only once at least one file part has been parsed. A body with only an action leaves
 * it false, and any exception resets it to false, though files already added stay in
 * UploadedFiles.
 */
using EraModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace EraRestService
{
    public class MultipartParser
    {
        byte[] requestData;

        public MultipartParser(Stream stream)
        {
            try
            {
                Success = false;
                // ISO-8859-1 maps every byte 0-255 to one char and back, so file bytes survive the
                // string round trip unchanged; the action's JSON and the file names are UTF-8 and
                // are read back as such.
                Encoding encoding = Encoding.GetEncoding("iso-8859-1");
                // Matches the empty spot right after the action part's name at the end of its
                // line; the JSON body starts after the blank line that ends the part headers.
                Regex regexAction = new Regex(@"(?<=SmartRentActionContent)(?=\r\n)");
                // Only parts whose header gives the name as filename*=utf-8'' are taken as files;
                // the match runs to the end of that header line.
                Regex regexFileName = new Regex(@"(?<=filename\*\=utf-8'')(.*?)(?=\r\n)");
				byte[] data = ToByteArray(stream);

                requestData = data;
                string stringRequest = encoding.GetString(data);
                if (stringRequest.IndexOf("\r\n") > -1)
                {
                    // The delimiter is the whole first line, such as "--b1". The body then splits
                    // into one section per part, plus a closing section "--\r\n" from the final
                    // "--b1--". That closing section matches neither regex and is ignored. The
                    // leading empty entry is removed by RemoveEmptyEntries.
                    String delimiter = stringRequest.Substring(0, stringRequest.IndexOf("\r\n"));
                    string[] sections = stringRequest.Split(new string[] { delimiter }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string section in sections)
                    {
                        Match mAction = regexAction.Match(section);
                        if (mAction.Success)
                        {
                            // The part body begins after the first blank line that follows the
                            // match.
                            int actionStartIndex = section.IndexOf("\r\n\r\n", mAction.Index) + "\r\n\r\n".Length;
                            string actionContent = section.Substring(actionStartIndex);
                            // Only the last CRLF is cut, which is the one written before the next
                            // boundary. For example, "{\"a\":1}\r\n" becomes "{\"a\":1}".
                            int actionEndIndex = actionContent.LastIndexOf("\r\n");
                            if (actionEndIndex > -1)
                            {
                                actionContent = actionContent.Substring(0, actionEndIndex);
                            }
                            // A later action part overwrites an earlier one. A JSON error jumps to
                            // the catch block and sets Success to false.
                            SRAction = JsonConvert.DeserializeObject<SmartRentAction>(Encoding.UTF8.GetString(encoding.GetBytes(actionContent)));
                        }
                        else
                        {
                            Match mFileName = regexFileName.Match(section);
                            if (mFileName.Success)
                            {
                                UploadedFile file = new UploadedFile();
                                file.FileName = Encoding.UTF8.GetString(encoding.GetBytes(mFileName.Value.Trim()));

                                int fileStartIndex = section.IndexOf("\r\n\r\n", mFileName.Index) + "\r\n\r\n".Length;
                                string fileContent = section.Substring(fileStartIndex);
                                int fileEndIndex = fileContent.LastIndexOf("\r\n");
                                if (fileEndIndex > -1)
                                {
                                    fileContent = fileContent.Substring(0, fileEndIndex);
                                }
                                // Latin-1 GetBytes turns each char back into its original byte, so
                                // the file data matches the request bytes exactly.
                                file.Data = encoding.GetBytes(fileContent);

                                // UploadedFiles stays null when no file part is found.
                                if (UploadedFiles == null)
                                {
                                    UploadedFiles = new List<UploadedFile>();
                                }
                                UploadedFiles.Add(file);
                                Success = true;
                                
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Success = false;
            }
        }

		/// <summary>
		/// Reads in 32 KB chunks until Read returns 0. The input stream is neither rewound nor
		/// disposed.
		/// </summary>
		private byte[] ToByteArray(Stream stream)
		{
			byte[] buffer = new byte[32768];
			using (MemoryStream ms = new MemoryStream())
			{
				while (true)
				{
					int read = stream.Read(buffer, 0, buffer.Length);
					if (read <= 0)
						return ms.ToArray();
					ms.Write(buffer, 0, read);
				}
			}
		}

        public SmartRentAction SRAction { get; private set; }
		public List<UploadedFile> UploadedFiles { get; set; }
        public bool Success { get; private set; }
    }

    /// <summary>
    /// One uploaded part: the decoded file name and the raw bytes of its body.
    /// </summary>
    public class UploadedFile
    {
        public string FileName { get; set; }
        public byte[] Data { get; set; }
    }
}
