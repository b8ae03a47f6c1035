/*
 * Serves, uploads, deletes and copies files under the localPath setting for requests routed to
 * this application. IsAuthorized and AcceptBodyTransfer both set the request to store its body in
 * a temp file and to be handled only once the body is complete, so a PUT reaches ProcessRequest
 * with the whole upload already on disk under TempFileName. ProcessRequest then branches on the
 * verb. A GET with a query string is a copy command, PUT moves the temp file into place, DELETE
 * removes a file, and every other verb reads one. Every outcome is reported through Reject with a
 * status code, success included.
 */
namespace ZalriRex.ApplicationServer.Applications {
	using System;
	using System.IO;
	using System.Xml.XPath;
	using System.Collections.Generic;


	///////////////////////////////////////////////////////////////////////////
	/// <summary>Handles requests for static files.</summary>
	///////////////////////////////////////////////////////////////////////////
	public class StaticFile : BaseApplication {
		
		///////////////////////////////////////////////////////////////////////
		public StaticFile() { }
		///////////////////////////////////////////////////////////////////////

	
		///////////////////////////////////////////////////////////////////////
		private static char[] QuerySeparator = new char[] { '&' };
		/// <summary>
		/// Used with a split count of 2, so a query segment is cut only at its first '=' and any
		/// later '=' stays inside the value.
		/// </summary>
		private static char[] ValueSeparator = new char[] { '=' };
		///////////////////////////////////////////////////////////////////////




		///////////////////////////////////////////////////////////////////////
		///The IsAuthorized method is called whenever a new HTTP request is
		///received so that you can determine whether the request is
		///authorized. The request body is stored in a temporary file and
		///handled once it is complete; the decision is left to the base class.
		///////////////////////////////////////////////////////////////////////
		public override bool IsAuthorized(IHttpRequest request, IUserCredentials user) {

			((IHttpPacket2)request).UseTempFile = true;
			((IHttpPacket2)request).HandleAfterCompletion = true;
			
			//call the base class handling for a more thorough inspection of the request
			return base.IsAuthorized(request, user);
		}




		///////////////////////////////////////////////////////////////////////
		///Accepts the transfer of the request body. The body is stored in a
		///temporary file and the request is handled once it is complete.
		///////////////////////////////////////////////////////////////////////
		public override bool AcceptBodyTransfer(IHttpRequest request) {
			((IHttpPacket2)request).UseTempFile = true;
			((IHttpPacket2)request).HandleAfterCompletion = true;
			// Accepts every body, whatever its size or verb, and sets the same two flags as
			// IsAuthorized so the body is buffered to TempFileName before ProcessRequest runs.
			return true;			
		}




		///////////////////////////////////////////////////////////////////////
		///This event handler is called just after every request to this
		///application is received. It is normal to process the request here
		///and return a page to the client
		///<param name="request">
		///An IRequest interface representing the request object
		///</param>
		///////////////////////////////////////////////////////////////////////
		public override void ProcessRequest(IHttpRequest request) {

			//check the querystring to see if a copy action was requested
			if (((IHttpPacket)request).Verb.Equals("GET") && ((IHttpPacket)request).Url.Query.Length > 0) {
				
				//split the query string at the ampersand decimetyre
				string[] segments = ((IHttpPacket)request).Url.Query.Substring(1).Split(QuerySeparator, StringSplitOptions.RemoveEmptyEntries);
				// Keys are stored lowercased, so a repeated name keeps only its last value:
				// '?src=a&SRC=b' leaves src = 'b'.
				SortedDictionary<string, string> queryData = new SortedDictionary<string, string>(); 
				string[] values;

				
				//build a list of query data and values. The key is stored in lowercase
				for (int i = 0; i < segments.Length; i++) {
					// For 'dst=x=y' this gives the name 'dst' and the value 'x=y'.
					values = segments[i].Split(ValueSeparator, 2);
					
					if (values.Length > 1) {
						queryData[values[0].ToLowerInvariant()] = values[1];
					} else {
						// A segment with no '=', such as 'src', still records the name but with a
						// null value, which is why the copy test below checks src and dst for null
						// as well as presence.
						queryData[values[0].ToLowerInvariant()] = null;
					}
				}

				
				//if the querystring contains an action key and that it equals copy and there is a
				//source and destination specified in the querystring then perform the copy action.
				//otherwise ignore the session.
				if (queryData.ContainsKey("action") && queryData["action"].Equals("copy") && queryData.ContainsKey("src") && queryData["src"] != null && queryData.ContainsKey("dst") && queryData["dst"] != null) {
					//combine the application local path with the source path specified from the querystring.
					//security check to prevent any one simply relocating directories is also included. Note 
					//that your environment should also consider authorising the request using the IsAuthorized
					//method to determine the request should be processed. but if individual files ever get read
					//or manipulated then it is sensible to put protection in here as well.
					string localFile = string.Empty;


					//making sure that the platform's directory separator is used in the path
					localFile = queryData["src"].Replace('/', Path.DirectorySeparatorChar);
					
					//the file name should not contain a ".." this is used to navigate up from the
					//current directory. Such requests are rejected.
					if (localFile.IndexOf("..") >= 0) {
						// The test is on the raw text, so any '..' anywhere in the name, even in
						// 'a..b.txt', gets 404 before any file is touched.
						request.Reject(404);
						Monitoring.Log(string.Format("File copy rejected because source {0} is invalid", localFile), "StaticFileApp");
						return;
					}
					
					
					//making sure that the platform's directory separator is used in the path
					string remoteFile = string.Empty;
					// The destination gets the same separator swap and '..' test as the source,
					// and both are taken relative to localPath.
					remoteFile = queryData["dst"].Replace('/', Path.DirectorySeparatorChar);
					
					//the file name should not contain a ".." this is used to navigate up from the
					//current directory. Such requests are rejected.
					if (remoteFile.IndexOf("..") >= 0) {
						request.Reject(404);
						Monitoring.Log(string.Format("File copy rejected because destination {0} is invalid", remoteFile), "StaticFileApp");
						return;
					}
					
					// localPath is joined by plain concatenation, not Path.Combine, so the setting
					// needs its trailing separator: 'root/' with src 'in/a.txt' gives
					// 'root/in/a.txt' on a platform whose separator is '/'.
					string srcFilePath = m_Settings["localPath"] + localFile;
					string remoteFilePath = m_Settings["localPath"] + remoteFile;
					// Missing parent folders of the destination are created so a copy can land in
					// a new subdirectory.
					if (!Directory.Exists(Path.GetDirectoryName(remoteFilePath))) {
						Directory.CreateDirectory(Path.GetDirectoryName(remoteFilePath));
					}
					// This File.Copy overload does not overwrite, so an existing destination
					// raises an IOException out of this method.
					File.Copy(srcFilePath, remoteFilePath);
					// Success goes through Reject as well, with 200 meaning the copy was made.
					request.Reject(200);
					Monitoring.Log(string.Format("File copy sucessfully executed from {0} to {1}", srcFilePath, remoteFilePath), "StaticFileApp");
					return;
				}
			} else {
				//get the name of the file that the client requested
				string localFile = string.Empty;
					
					
				//to obtain the actual path we remove the baseUrlpath which we will
				//have obtained from the configuration file and then replace all the
				//forward slashes of the URL with the directory separator of the
				//platform's file system.
				if (m_AppID.Length < ((IHttpPacket)request).Url.LocalPath.Length) {
					// Drops the first m_AppID.Length + 1 characters of the path, the application
					// ID plus one separator. When the path is no longer than the ID, localFile
					// stays empty and the request maps to localPath itself.
					localFile = ((IHttpPacket)request).Url.LocalPath.Substring(m_AppID.Length + 1).Replace('/', Path.DirectorySeparatorChar);
				}
					
					
				//we will allow our client to download a file, the file name should not contain
				//a ".." this is used to navigate up from the current directory. Such requests
				//are rejected.
				if (localFile.IndexOf("..") >= 0) {
					// This is the same raw '..' test as the copy path, and a blocked download,
					// upload or delete all answer 404.
					request.Reject(404);
				} else {
					//combine the application local path with the file that was requested
					//by the client to obtain the full file path.
					string fullFilePath = m_Settings["localPath"] + localFile;


					//if the verb is put then we're uploading a file
					if (((IHttpPacket)request).Verb.Equals("PUT", StringComparison.OrdinalIgnoreCase)) {
						// TempFileName comes from the temp-file buffering requested in
						// IsAuthorized and AcceptBodyTransfer. When it is empty there is no stored
						// body to copy, so the upload gets 500.
						if (!string.IsNullOrEmpty(((IHttpPacket2)request).TempFileName)) {
							try {
								//if the directory doesn't exist then create it
								if (!Directory.Exists(Path.GetDirectoryName(fullFilePath))) {
									Directory.CreateDirectory(Path.GetDirectoryName(fullFilePath));
								}
		
		
								//copy the file to the destination location then inform the client that we accept
								//and have processed the request.
								File.Copy(((IHttpPacket2)request).TempFileName, fullFilePath, true);
								// The File.Copy above passes true, so an upload replaces an
								// existing file, and 204 reports success without content.
								request.Reject(204);
								Monitoring.Log(string.Format("A new file has been uploaded to {0}", fullFilePath), "StaticFileApp");
							} catch (Exception ex) {
								Monitoring.Log(ex.ToString(), "StaticFileApp");
							}
						} else {
							request.Reject(500, "No temp file name");
						}
					} else if (((IHttpPacket)request).Verb.Equals("DELETE", StringComparison.OrdinalIgnoreCase)) {
						//if the verb is a delete then delete the file.
						try {
							// A missing file is skipped but still reaches the 204 below, so DELETE
							// reports success whether or not the file existed.
							if (File.Exists(fullFilePath)) {
								File.Delete(fullFilePath);
							}
							request.Reject(204);
							Monitoring.Log(string.Format("File {0} has been deleted", fullFilePath), "StaticFileApp");
						} catch (Exception ex) {
							Monitoring.Log(ex.ToString(), "StaticFileApp");
							// Failures such as a denied delete are logged in full, and only the
							// exception message goes back with the 500.
							request.Reject(500, ex.Message);
						}
						

					} else {
					
						//all other cases it is a get or head request so we read the file		
						//if the file doesn't exist then tell the client in which
						//case we will reject the request with a 404 error.
						if (!File.Exists(fullFilePath)) {
							// Any verb other than PUT and DELETE ends up here, not only GET and
							// HEAD, and is treated as a read.
							request.Reject(404);
						} else {
							//we build the response packet with the contents of the file.

							//check for the content-type of the file and insert that into the header
							string contentType = BasePacket.GetHttpString(Path.GetExtension(fullFilePath));

							//this value can be null if the file was of a type we do not recognise. In this
							//case we just leave the type as none and it is down to the client to decide what
							//content type it should be.
							if (contentType != null) {
								// GetHttpString is given the extension with its dot, as
								// Path.GetExtension returns it. When it yields null, no
								// content-type header is added.
								request.Response.Headers.Add("content-type", contentType);
							}

							//are we simply performing a header request? If so we will attach the file length
							//to the response and finish.
							if (((IHttpPacket)request).Verb.Equals("HEAD", StringComparison.OrdinalIgnoreCase)) {
								// A HEAD reply carries only the type and the file size in bytes as
								// Content-Length, and the file is never opened.
								request.Response.Headers.Add("Content-Length", (new FileInfo(fullFilePath).Length).ToString());
								request.Reject(200);
							} else {

								//check for chunked transfer feature True means we read the file in as small
								//blocks and send it back in little chunks rather than all in one go. This
								//is slower but allows us to monitor progress.
								String sendOptions = m_Settings["sendOptions"];
								// Streaming is used only when sendOptions is 'chunked' in any case
								// and the response is the concrete HttpResponse, whose stream is
								// needed below. Otherwise the whole file goes through SendFile.
								if (!string.IsNullOrEmpty(sendOptions) && sendOptions.Equals("chunked", StringComparison.OrdinalIgnoreCase) && request.Response is HttpResponse) {

									// x-cr-length gives the full size even when the body goes out
									// in chunks without a Content-Length.
									long nLen = new FileInfo(fullFilePath).Length;
									request.Response.Headers.Add("x-cr-length", nLen.ToString());

									bool bUseChunked = true;
									// Chunking is on by default. It is turned off only for a
									// User-Agent that starts with NSPlayer, and a request without
									// a User-Agent keeps it on.
									if (request.Headers["User-Agent"] != null) {
										bUseChunked = !request.Headers["User-Agent"].Value.StartsWith("NSPlayer"); //For Windows Media player Do not Chunk when content is sent
									}

									if (!bUseChunked) { //for the Windows Media Player. 
										// When not chunking, the length is declared up front and
										// SendFile in the else branch below sends the file in one
										// go.
										request.Response.Headers.Add("Content-Length", nLen.ToString());
									}

									//Send file in chunked mode if we chose that option.
									if (bUseChunked) {
										//access the internal response stream so we can send things quickly
										using (Stream stream = ((HttpResponse)request.Response).GetResponseStream(bUseChunked, false)) {
											//creates a new buffer where we read the file
											byte[] buffer = new byte[1024];
											int count;

											//reads up to 1Kb of data from the file each time around
											using (Stream file = File.Open(fullFilePath, FileMode.Open, FileAccess.Read, FileShare.Read)) {
												// Each pass reads up to 1024 bytes and writes
												// exactly count of them, so the last short block is
												// not padded, and a Read of 0 ends the loop at end
												// of file.
												while ((count = file.Read(buffer, 0, buffer.Length)) > 0){
													//write that block of the file to the response stream. Note this
													//will send it to the client chunk by chunk.
													stream.Write(buffer, 0, count);
												}
											}
										}

									} else {
										//send the file content buffered
										request.Response.SendFile(fullFilePath);
									}
								} else {
									//send the file content buffered
									request.Response.SendFile(fullFilePath);
								}
							}
						}
					}
				}
			}
		}
	}
}
