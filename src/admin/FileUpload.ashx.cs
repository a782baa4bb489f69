/*
 * Serves one upload folder over HTTP for a file-upload client. GET with a file query value streams
 * that file as a download, and GET without one lists every stored file as JSON. POST saves each
 * posted file and answers with JSON, and DELETE removes the named file. ProcessRequest maps the
 * folder, resolves the optional file name and then branches on the method. CreateFileResponse and
 * CreateFileUrl build the JSON entries, SerializeUploaderResponse writes them, and
 * FromStreamToStream does the copying in both directions.
 */
using System;
using System.IO;
using System.Web;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;

namespace WebSite.Admin
{
    public class FileUpload : IHttpHandler
    {
        private const FilesDisposition FILES_DISPOSITION = FilesDisposition.ServerRoot;
        /// <summary>
        /// Virtual folder, relative to the site root, that holds every file; MapPath turns it into
        /// the disk folder and CreateFileUrl puts it into the public links.
        /// </summary>
        private const string FilesPath = "/files";
        /// <summary>
        /// Key naming the target file for download and delete; CreateFileUrl also uses it to build
        /// deleteUrl.
        /// </summary>
        private const string FileQueryVar = "file";
        private const string FileGetContentType = "application/octet-stream";

        /// <summary>
        /// Each posted file gets up to three save attempts, with a 100 ms pause after each failure.
        /// </summary>
        private const int AttemptsToWrite = 3;
        private const int AttemptWait = 100;

        /// <summary>
        /// Largest chunk FromStreamToStream moves at once; smaller sources get a buffer of exactly
        /// their length.
        /// </summary>
        private const int BufferSize = 4 * 1024 * 1024; //4Mo

        private enum FilesDisposition
        {
            ServerRoot, HandlerRoot, Absolute
        }

        /// <summary>
        /// Returning false makes ASP.NET build a new handler instance for every request.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }

        /// <summary>
        /// Builds a link to a stored file from only its file name part, so a full disk path may be
        /// passed. For C:\data\a b.txt, ServerRoot gives scheme and host followed by /files/a b.txt
        /// without encoding. HandlerRoot puts the handler's own directory, with backslashes turned
        /// into slashes, before /files. Absolute appends ?file=a+b.txt to the handler's URI, so the
        /// link comes back to ProcessRequest.
        /// </summary>
        private string CreateFileUrl(string fileName, FilesDisposition filesDisposition)
        {
            switch (filesDisposition)
            {
                case FilesDisposition.ServerRoot:
                    return string.Format("{0}{1}/{2}",
                              HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority), FilesPath, Path.GetFileName(fileName));
                case FilesDisposition.HandlerRoot:
                    return string.Format("{0}{1}{2}/{3}",
                              HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority), Path.GetDirectoryName(HttpContext.Current.Request.CurrentExecutionFilePath).Replace("\\", "/"), FilesPath, Path.GetFileName(fileName));
                case FilesDisposition.Absolute:
                    return string.Format("{0}?{1}={2}",
                               HttpContext.Current.Request.Url.AbsoluteUri, FileQueryVar, HttpUtility.UrlEncode(Path.GetFileName(fileName)));
                default:
                    return string.Empty;
            }

        }

        /// <summary>
        /// JSON shape of one file entry; the DataMember field names become the JSON keys exactly as
        /// written.
        /// </summary>
        [DataContract]
        private class FileResponse
        {
            [DataMember]
            public string name;

            [DataMember]
            public long size;

            [DataMember]
            public string type;

            [DataMember]
            public string url;

            [DataMember]
            public string error;

            [DataMember]
            public string deleteUrl;

            [DataMember]
            public string deleteType;
        }

        /// <summary>
        /// The download link points straight at the static folder. deleteUrl points back at this
        /// handler with the name in the query, and deleteType tells the client to call it with
        /// DELETE; type is always empty.
        /// </summary>
        private FileResponse CreateFileResponse(string fileName, long size, string error)
        {
            return new FileResponse
            {
                name = Path.GetFileName(fileName),
                size = size,
                type = string.Empty,
                url = CreateFileUrl(fileName, FilesDisposition.ServerRoot),
                error = error,
                deleteUrl = CreateFileUrl(fileName, FilesDisposition.Absolute),
                deleteType = "DELETE",
            };
        }

        /// <summary>
        /// Wraps the entries so the JSON body is an object with a single files array, even when
        /// there are no files.
        /// </summary>
        [DataContract]
        private class UploaderResponse
        {
            [DataMember]
            public FileResponse[] files;

            public UploaderResponse(FileResponse[] fileResponses)
            {
                files = fileResponses;
            }
        }

        /// <summary>
        /// Serializes directly into the response output stream; nothing here sets a content type.
        /// </summary>
        private void SerializeUploaderResponse(System.Collections.Generic.List<FileResponse> fileResponses)
        {
            DataContractJsonSerializer dataContractJsonSerializer = new DataContractJsonSerializer(typeof(UploaderResponse));

            dataContractJsonSerializer.WriteObject(HttpContext.Current.Response.OutputStream, new UploaderResponse(fileResponses.ToArray()));
        }

        //Ensure you use FileAccess.Read to send files and FileAccess.Write to read into
        private void FromStreamToStream(Stream source, Stream destination)
        {
            // Copies exactly source.Length bytes in chunks of at most BufferSize, so memory stays
            // bounded; a 10 MB source (1024×1024 bytes per MB) moves as 4, 4 and 2 MB reads. It
            // relies on Length, so the source must be seekable and positioned at its start. An
            // empty source allocates a zero-length buffer and copies nothing.
            var bufferSize = source.Length >= BufferSize ? BufferSize : (int)source.Length;
            var remaining = source.Length;

            byte[] buffer = new byte[bufferSize];

            while (remaining > 0)
            {
                int bytesRead = source.Read(buffer, 0, remaining > bufferSize ? bufferSize : (int)remaining);
                destination.Write(buffer, 0, bytesRead);

                remaining -= bytesRead;
            }
        }

        /// <summary>
        /// Every method shares the first steps: the folder is created on first use, and a file
        /// query value is checked for existence before any branch runs.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            var oServer = context.Server;
            var oResponse = context.Response;
            var oRequest = context.Request;

            FilesDisposition filesDisposition = FilesDisposition.ServerRoot;

            string fsPath = oServer.MapPath(FilesPath);
            if (!Directory.Exists(fsPath))
            {
                Directory.CreateDirectory(fsPath);
            }

            // HttpRequest's indexer also searches form fields, cookies and server variables, not
            // only the query string.
            string requestedFile = oRequest[FileQueryVar];
            string fsFullPath = null, requestedFileInfo = null;
            if (requestedFile != null)
            {
                requestedFileInfo = HttpUtility.UrlDecode(requestedFile);
                fsFullPath = string.Format(@"{0}\{1}", fsPath, Path.GetFileName(requestedFileInfo));
                // A present but blank or unknown name ends the request with 404 for every method,
                // POST included.
                if (requestedFile.Trim().Length == 0 || !File.Exists(fsFullPath))
                {
                    oResponse.StatusCode = (int)System.Net.HttpStatusCode.NotFound;
                    oResponse.StatusDescription = "File not found";
                    oResponse.End();

                    return;
                }
            }

            // Method names are upper-cased before comparison, so get and GET are treated alike.
            if (oRequest.HttpMethod.ToUpper() == HttpMethods.Get)
            {
                if (fsFullPath != null)
                {
                    oResponse.ContentType = FileGetContentType;
                    // The suggested download name keeps the base name and upper-cases the
                    // extension: report.pdf is offered as report.PDF.
                    oResponse.AddHeader("Content-Disposition", string.Format("attachment; filename={0}{1}", Path.GetFileNameWithoutExtension(requestedFileInfo), Path.GetExtension(requestedFileInfo).ToUpper()));

                    // About reading and sending files: Performant. Works perfectly with big files. The line is held until the file is completely sent and the file is not kept in server memory.
                    using (FileStream fileStream = new FileStream(fsFullPath, FileMode.Open, FileAccess.Read))
                    {
                        // The file goes chunk by chunk into the output stream, which is closed
                        // before End finishes the response.
                        FromStreamToStream(fileStream, oResponse.OutputStream);
                        oResponse.OutputStream.Close();
                    }

                    oResponse.End();
                }
                else
                {
                    System.Collections.Generic.List<FileResponse> fileResponses = new System.Collections.Generic.List<FileResponse>();

                    // Only top-level files of the folder are listed, with sizes read from disk.
                    string[] ficheros = Directory.GetFiles(fsPath);

                    foreach (string fichero in ficheros)
                    {
                        fileResponses.Add(CreateFileResponse(fichero, new FileInfo(fichero).Length, string.Empty));
                    }

                    SerializeUploaderResponse(fileResponses);
                }

                return;
            }
            else if (oRequest.HttpMethod.ToUpper() == HttpMethods.Post)
            {
                System.Collections.Generic.List<FileResponse> fileResponses = new System.Collections.Generic.List<FileResponse>();

                // Each posted file is handled on its own, so one failure yields an entry with
                // error text while the others still save.
                for (int i = 0; i < oRequest.Files.Count; i++)
                {
                    HttpPostedFile httpPostedFile = oRequest.Files[i];

                    // The target path uses only the file name part of the client-supplied name.
                    string fileSavePath = string.Format(@"{0}\{1}", fsPath, Path.GetFileName(httpPostedFile.FileName));

                    string error = string.Empty;

                    // If there is an error when writing the file (for example when there is no write permission), retry up to three times
                    //isn't really usefull to retry because AntiVir can keep the file for a long time open
                    for (int attemptsCounter = 0; attemptsCounter < AttemptsToWrite; attemptsCounter++)
                    {
                        // Cleared on every attempt, so only the last attempt's failure is
                        // reported.
                        error = string.Empty;
                        // A taken name gets a timestamp suffix of the form a_yyyyMMddHHmmss.txt
                        // from the current local time; a file left behind by a failed attempt also
                        // triggers this on the next attempt.
                        if (File.Exists(fileSavePath)) //ne devrait pas arriver
                        {
                            fileSavePath = string.Format(@"{0}\{1}_{2:yyyyMMddHHmmss}{3}", fsPath,
                                Path.GetFileNameWithoutExtension(fileSavePath), DateTime.Now, Path.GetExtension(fileSavePath));
                        }

                        try
                        {
                            // CreateNew throws rather than overwrite if the path exists, and that
                            // counts as a failed attempt.
                            using (Stream writeStream = new FileStream(fileSavePath, FileMode.CreateNew, FileAccess.Write))
                            {
                                httpPostedFile.InputStream.Position = 0; // a failed attempt has read part of it
                                FromStreamToStream(httpPostedFile.InputStream, writeStream);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The message is kept and logged, and after a 100 ms sleep the next
                            // attempt runs; after the third failure the loop ends with this
                            // message.
                            error = ex.Message;

                            ExceptionLog.Log("Failed to saved image in FileUpload", ex);

                            System.Threading.Thread.Sleep(AttemptWait);

                            continue;
                        }

                        break;
                    }

                    // The entry's size is the posted ContentLength, not a length read back from
                    // disk.
                    fileResponses.Add(CreateFileResponse(httpPostedFile.FileName, httpPostedFile.ContentLength, error));
                }

                // One JSON body covers all posted files in order; with no files it holds an empty
                // array.
                SerializeUploaderResponse(fileResponses);

                return;
            }
            else if (oRequest.HttpMethod.ToUpper() == HttpMethods.Delete)
            {
                bool del = true;
                // Without a file query value fsFullPath is null, File.Delete throws, and the catch
                // reports false instead of failing the request.
                try { File.Delete(fsFullPath); }
                catch { del = false; }

                // Answers with a one-key JSON object such as {"a.txt":true}, keyed by the decoded
                // name.
                oResponse.Write(string.Format("{{\"{0}\":{1}}}", requestedFileInfo, del.ToString().ToLower()));
            }
            else
            {
                // Any method other than GET, POST or DELETE gets 405.
                oResponse.StatusCode = (int)System.Net.HttpStatusCode.MethodNotAllowed;
                oResponse.StatusDescription = "Method not allowed";
                oResponse.End();

                return;
            }

            // Only the DELETE branch reaches this line, because the others return or end earlier.
            oResponse.End();
        }

        /// <summary>
        /// Ugly... But fully functional... HttpMethod enum in .NET is Incomplete/Incorrect.
        /// </summary>
        private static class HttpMethods
        {
            /// <summary>
            /// Compared against the upper-cased HttpMethod in ProcessRequest.
            /// </summary>
            public const string Get = "GET";
            public const string Post = "POST";
            public const string Delete = "DELETE";
        }
    }
}
