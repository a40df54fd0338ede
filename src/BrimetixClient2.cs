/*
 * Drives one model repair against a remote HTTP service as a chain of calls that must run in
 * order. It uploads the bytes with their MD5 to get a file id, posts a repair job for that id to
 * get a job id, and polls the job's status until it reports SUCCESS or FAILED. It then reads the
 * job's result description and downloads the repaired file by the id found in that description.
 * Each step returns a holder whose status.success is 1 or 0 with the HTTP code and reason, and the
 * first 0 stops the chain and becomes the result. All calls share one HttpClient, which carries
 * the authorization header, and one cancellation source, whose Cancel ends a run with a null
 * result.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.Data.Json;
using Windows.Foundation;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using Windows.Storage.Streams;

namespace CyroNix
{
    // Activation factory
    [Windows.Foundation.Metadata.ActivatableAttribute(typeof (IBrimetixClientFactory), 16777216u)]

    // Thread
    [Windows.Foundation.Metadata.ThreadingAttribute(Windows.Foundation.Metadata.ThreadingModel.Both)]

    [Windows.Foundation.Metadata.MarshalingBehaviorAttribute(Windows.Foundation.Metadata.MarshalingType.Agile)]

    [Windows.Foundation.Metadata.VersionAttribute(16777216u)]
    public sealed class BrimetixClient2 : IDisposable, IBrimetixClientClass
    {
        /// <summary>
        /// Initial wait in milliseconds between status polls; RepairDataAsync raises it to 10000
        /// and then 20000 as the total waiting time grows.
        /// </summary>
        private readonly int m_CheckDelay = 5000;
        #region VARIABLES

        /// <summary>
        /// Shared by every request; its BaseAddress lets the endpoint paths be relative, and its
        /// default header authenticates each call. Released in Dispose.
        /// </summary>
        private HttpClient m_HttpClient;
        /// <summary>
        /// Every request and delay reads this field anew when it starts, so replacing it in
        /// SetCancelationToken affects later steps of a run in progress as well as new runs.
        /// </summary>
        private CancellationTokenSource m_CancellationSource;
        /// <summary>
        /// Set once Dispose has released the client and cancellation source, so a second Dispose
        /// does nothing.
        /// </summary>
        private bool m_Disposed;

        #endregion

        #region PUBLIC METHODS

        // /// <summary>   Initializes a new instance of the BrimetixClient2 class.   </summary>
        // /// <param name="user">        The user.   </param>
        // /// <param name="password">    The password.  </param>
        public BrimetixClient2([In] string user, [In] string password)
        {
            // Both constructors build the client the same way; this one joins a fixed prefix, the
            // user and the password with colons and sends their Base64 form as X-Authorization on
            // every request.
            m_HttpClient = new HttpClient { BaseAddress = new Uri(BrimetixEndPoints.BaseUrl) };
            var userPass = "cyronix:" + user + ":" + password;
            m_HttpClient.DefaultRequestHeaders.Add("X-Authorization", GetBase64String(userPass));
            m_CancellationSource = new CancellationTokenSource();
        }

        // /// <summary>   Initializes a new instance of the BrimetixClient2 class.   </summary>
        // /// <param name="token">   The token.  </param>
        public BrimetixClient2([In] string token)
        {
            m_HttpClient = new HttpClient { BaseAddress = new Uri(BrimetixEndPoints.BaseUrl) };
            // The token is sent as given, without the Base64 step the other constructor applies.
            m_HttpClient.DefaultRequestHeaders.Add("X-Authorization", token);
            m_CancellationSource = new CancellationTokenSource();
        }

        public void SetCancelationToken()
        {
            // After Cancel the old source stays cancelled and any call using it ends at once, so a
            // fresh source is needed before another repair can run.
            m_CancellationSource = new CancellationTokenSource();
        }

        #endregion

        #region METHODS

        // /// <summary>   Repair data.   </summary>
        // /// <param name="streamData">  Information describing the stream. </param>
        // /// <param name="type">        The type.  </param>
        // ///
        // /// <returns>   An asynchronous result that yields a RepairResultHolder.  </returns>
        public IAsyncOperation<RepairResultHolder> RepairData(IRandomAccessStream streamData, StreamFormat type)
        {
            // Exposes the Task-based chain as a Windows Runtime async operation so callers across
            // the WinRT boundary can await it; the result is null when the run was cancelled.
            return RepairDataAsync(streamData, type).AsAsyncOperation();
        }

        // /// <summary>   Repair data.   </summary>
        // /// <param name="streamData">  Information describing the stream. </param>
        // /// <param name="type">        The type.  </param>
        // ///
        // /// <returns>   A RepairResultHolder.  </returns>
        async Task<RepairResultHolder> RepairDataAsync(IRandomAccessStream streamData, StreamFormat type)
        {
            // Stays null only on the cancellation path; every other path that does not throw sets
            // a holder, either a failure holder with the status of the step that failed or a
            // success holder with the repaired stream.
            RepairResultHolder ret = null;
            try
            {
                var upload = await UploadData(streamData, type);
                // success 0 means the step failed, either by a non-success HTTP code or by a reply
                // missing the expected field; its status, with httpstatus and httpmessage, is
                // handed back unchanged.
                if (upload.status.success == 0)
                {
                    ret = new RepairResultHolder(upload.status);
                }
                else
                {
                    // upload.data holds the server's file id, which the job takes as its
                    // parameter.
                    var job = await RunJob(upload.data);
                    if (job.status.success == 0)
                    {
                        ret = new RepairResultHolder(job.status);
                    }
                    else
                    {
                        // Run the job to check if the file is repaired
                        int time = 0;
                        // Start checking every 5 seconds
                        int checkTimming = m_CheckDelay;
                        // Polling schedule, traced: the wait is 5000 ms until the running total
                        // passes 30000, so seven polls wait 5 s (total 35000); then fifteen polls
                        // wait 10 s (totals 45000 to 185000); past 180000 each wait is 20 s. There
                        // is no upper bound, so the loop runs until the job ends, a status call
                        // fails or the run is cancelled.
                        StringResult status = new StringResult();
                        do
                        {
                            // Delay 
                            await Task.Delay(checkTimming, m_CancellationSource.Token);
                            // Get if the job is ready
                            status = await RetreiveJobStatus(job.data);
                            // A failed status request ends the run at once with that status,
                            // skipping the rest of the schedule.
                            if (status.status.success == 0)
                            {
                                return new RepairResultHolder(status.status);
                            }// Add the delay to a variable to know the total time
                            time += checkTimming;
                            // Update the checking time 
                            if (time > 30000 && time <= 180000)
                            {
                                checkTimming = 10000;
                            }
                            else if (time > 180000)
                            {
                                checkTimming = 20000;
                            }
                        } while (status.data != null && (status.data != "SUCCESS" && status.data != "FAILED"));
                        // The loop also ends when status.data is null; that case, like FAILED,
                        // falls to the else branch below and is reported as a failure.
                        if (status.data == "SUCCESS")
                        {
                            // The result description is read only after SUCCESS, since the
                            // repaired file id it carries is what the download needs.
                            var result = await RetreiveJobResult(job.data);
                            if (result.status.success == 0)
                            {
                                ret = new RepairResultHolder(result.status);
                            }
                            else
                            {
                                // Get the download file
                                var download = await DownloadFile(result.data.repaired.fileuuid);
                                if (download.status.success == 0)
                                {
                                    ret = new RepairResultHolder(download.status);
                                }
                                else
                                {
                                    // The downloaded bytes are copied into a new in-memory stream
                                    // that goes to the caller inside the holder, together with the
                                    // result description and the download's status.
                                    InMemoryRandomAccessStream stream = new InMemoryRandomAccessStream();
                                    await stream.WriteAsync(download.data.AsBuffer());
                                    ret = new RepairResultHolder(stream, result.data, download.status);
                                }
                            }
                        }
                        else
                        {
                            // The status request itself succeeded here with success 1, so success
                            // is set to 0 to report the FAILED or null job status as a failed
                            // repair; status.error holds the job's error message from the status
                            // reply.
                            status.status.success = 0;
                            ret = new RepairResultHolder(status.status);
                        }
                    }
                }
            }
            // Doesn't throw the error
            catch (TaskCanceledException)
            {
                // Cancel, through Task.Delay or any HTTP call, surfaces as TaskCanceledException,
                // and the run then yields null instead of a holder, so callers must treat null as
                // cancelled.
                return null;
            }
            catch (Exception e)
            {
                // Any other exception, such as an unsupported format from GenerateFilename or a
                // JSON parse error, reaches the caller.
                throw e;
            }
            return ret;
        }

        // /// <summary>   Upload data.   </summary>
        // /// <param name="streamData">  Information describing the stream. </param>
        // /// <param name="type">        The type.  </param>
        // ///
        // /// <returns>   A StringResult.  </returns>
        async Task<StringResult> UploadData(IRandomAccessStream streamData, StreamFormat type)
        {
            // Every step method starts with success 0 and sets it to 1 only after the reply
            // carried the value it needs.
            StringResult ret = new StringResult();
            // Data
            ulong size = streamData.Size;
            // The whole model is read into memory from position 0, whatever the stream's current
            // position, because the same bytes are needed for both the hash and the request body.
            byte[] dataBuffer = new byte[size];
            // Disposing the reader closes the input stream it was given.
            using (DataReader reader = new DataReader(streamData.GetInputStreamAt(0)))
            {
                await reader.LoadAsync((uint)size);
                reader.ReadBytes(dataBuffer);
            }

            // File MD5
            var hasher = HashAlgorithmProvider.OpenAlgorithm(HashAlgorithmNames.Md5);
            var buf = hasher.HashData(dataBuffer.AsBuffer());
            byte[] hashBuffer;
            CryptographicBuffer.CopyToByteArray(buf, out hashBuffer);
            // BitConverter gives upper-case pairs joined by dashes, e.g. bytes 0x4A 0x0F become
            // "4A-0F"; removing dashes and lowering gives "4a0f", so the header holds the
            // 32-character lower-case hex MD5 of the upload.
            var hash = BitConverter.ToString(hashBuffer).Replace("-", string.Empty).ToLower();

            // Data 
            ByteArrayContent content = new ByteArrayContent(dataBuffer);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            // The description and the file name are sent Base64-encoded, as the credentials are.
            content.Headers.Add("X-Description", GetBase64String("3DBuilder_Data"));
            content.Headers.Add("X-Filename", GenerateFilename(type));
            content.Headers.Add("X-File-MD5", hash);

            // HTTP error codes do not throw here; they are read from the status code below.
            HttpResponseMessage response = await m_HttpClient.PostAsync(BrimetixEndPoints.Files, content, m_CancellationSource.Token);
            // Set status
            ret.status.httpstatus = (int)response.StatusCode;
            ret.status.httpmessage = response.ReasonPhrase;
            ret.status.error = string.Empty;
            // Starts as failed; only a success code plus a fileuuid in the reply change it to 1.
            ret.status.success = 0;

            // 201 
            if (!response.IsSuccessStatusCode)
            {
                return ret;
            }

            Stream result = await response.Content.ReadAsStreamAsync();
            // ParseJsonValue returns null when the body is empty and the empty string when the
            // field is absent.
            ret.data = ParseJsonValue(result, "fileuuid");
            if (ret.data == null)
            {
                // It should be triggered when the response not contains the expected data
                return ret;
            }

            ret.status.success = 1;
            return ret;
        }

        // /// <summary>   Run a job.   </summary>
        // /// <param name="fileID">  Identifier for the file. </param>
        // ///
        // /// <returns>   A StringResult.  </returns>
        async Task<StringResult> RunJob(string fileID)
        {
            StringResult ret = new StringResult();
            var jsonObject = new JsonObject();
            // Asks the server for a REPAIR job on the uploaded file; the reply's jobuuid
            // identifies the job in later status and result calls.
            jsonObject.Add("jobtype", JsonValue.CreateStringValue("REPAIR"));
            jsonObject.Add("jobparameter", JsonValue.CreateStringValue(fileID));
            var content = new StringContent(jsonObject.Stringify());
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            HttpResponseMessage response = await m_HttpClient.PostAsync(BrimetixEndPoints.Jobs, content, m_CancellationSource.Token);
            // Set status
            ret.status.httpstatus = (int)response.StatusCode;
            ret.status.httpmessage = response.ReasonPhrase;
            ret.status.error = string.Empty;
            ret.status.success = 0;

            // 201 
            if (!response.IsSuccessStatusCode)
            {
                return ret;
            }

            Stream result = await response.Content.ReadAsStreamAsync();
            ret.data = ParseJsonValue(result, "jobuuid");
            if (ret.data == null)
            {
                // It should be triggered when the response not contains the expected data
                return ret;
            }

            ret.status.success = 1;
            return ret;
        }

        // /// <summary>   Retreive job status.   </summary>
        // /// <param name="jobID">   Identifier for the job.  </param>
        // ///
        // /// <returns>   A StringResult holding the job status.  </returns>
        async Task<StringResult> RetreiveJobStatus(string jobID)
        {
            StringResult ret = new StringResult();
            // One poll; RepairDataAsync repeats it on its schedule.
            HttpResponseMessage response = await m_HttpClient.GetAsync(BrimetixEndPoints.Status(jobID), m_CancellationSource.Token);
            // Set status
            ret.status.httpstatus = (int)response.StatusCode;
            ret.status.httpmessage = response.ReasonPhrase;
            ret.status.success = 0;
            ret.status.error = string.Empty;

            if (!response.IsSuccessStatusCode)
            {
                return ret;
            }

            Stream result = await response.Content.ReadAsStreamAsync();
            JobDescription job = ParseJsonJob(result);
            // job.status is the server's jobstatus text, compared by the caller against SUCCESS
            // and FAILED; the job's error message is copied into status.error so a FAILED job
            // reports why.
            ret.data = job.status;
            ret.status.error = job.errmsg;
            // A reply without jobstatus yields the empty string, which passes this check and keeps
            // the caller polling.
            if (ret.data == null)
            {
                // It should be triggered when the response not contains the expected data
                return ret;
            }

            ret.status.success = 1;
            return ret;
        }

        // /// <summary>   Retreive job result.   </summary>
        // /// <param name="jobID">   Identifier for the job.  </param>
        // ///
        // /// <returns>   A JobResult.  </returns>
        async Task<JobResult> RetreiveJobResult(string jobID)
        {
            JobResult ret = new JobResult();
            HttpResponseMessage response = await m_HttpClient.GetAsync(BrimetixEndPoints.Results(jobID), m_CancellationSource.Token);
            // Set status
            ret.status.httpstatus = (int)response.StatusCode;
            ret.status.httpmessage = response.ReasonPhrase;
            ret.status.success = 0;
            ret.status.error = string.Empty;
            if (!response.IsSuccessStatusCode)
            {
                return ret;
            }

            Stream result = await response.Content.ReadAsStreamAsync();
            // Check if the file has been repaired
            ret.data = ParseJsonResultsResponse(result);

            ret.status.success = 1;
            return ret;
        }

        // /// <summary>   Download file.   </summary>
        // /// <param name="fileID">  Identifier for the file. </param>
        // ///
        // /// <returns>   A BufferResult.  </returns>
        async Task<BufferResult> DownloadFile(string fileID)
        {
            BufferResult ret = new BufferResult();
            // Fetches the repaired model's bytes by the file id taken from the result description.
            HttpResponseMessage response = await m_HttpClient.GetAsync(BrimetixEndPoints.Download(fileID), m_CancellationSource.Token);

            // Set status
            ret.status.httpstatus = (int)response.StatusCode;
            ret.status.httpmessage = response.ReasonPhrase;
            ret.status.success = 0;
            ret.status.error = string.Empty;

            if (!response.IsSuccessStatusCode)
            {
                return ret;
            }
            // Reads the whole body into one array, which RepairDataAsync then copies into its
            // in-memory stream.
            ret.data = await response.Content.ReadAsByteArrayAsync();
            if (ret.data == null)
            {
                // It should be triggered when the response not contains the expected data
                return ret;
            }

            ret.status.success = 1;
            return ret;
        }

        #endregion

        #region STATIC_METHODS

        // /// <summary>   Base 64 string.   </summary>
        // /// <param name="input">   The input.  </param>
        // ///
        // /// <returns>   A string.  </returns>
        static string GetBase64String(string input)
        {
            // UTF-8 then Base64, used for every encoded header, e.g. "stream.stl" is sent as the
            // Base64 of its ten bytes.
            byte[] bytes = Encoding.UTF8.GetBytes(input);
            return Convert.ToBase64String(bytes);
        }

        // /// <summary>   Generates a filename.   </summary>
        // /// <param name="type">    The type.  </param>
        // ///
        // /// <returns>   The filename.   </returns>
        static string GenerateFilename(StreamFormat type)
        {
            string result = string.Empty;
            // Maps each supported format to a fixed Base64-encoded file name; any other value
            // throws ArgumentException, which ends the upload after hashing but before any request
            // is sent.
            switch (type)
            {
                case StreamFormat.StreamStl:
                    result = GetBase64String("stream.stl");
                    break;
                case StreamFormat.Stream3mf:
                    result = GetBase64String("stream.3mf");
                    break;
                case StreamFormat.StreamObj:
                    result = GetBase64String("stream.obj");
                    break;
                default:
                    throw new ArgumentException("Not supported", "type");
            }
            return result;
        }

        // /// <summary>   Parses a json value.   </summary>
        // /// <param name="response">    The response.   </param>
        // /// <param name="valueID">     Identifier for the value.  </param>
        // ///
        // /// <returns>   The value.   </returns>
        static string ParseJsonValue(Stream response, string valueID)
        {
            // Null is returned for a null stream or an empty body; a body without the field gives
            // the empty string. The reader's using block also disposes the response stream.
            string ret = null;
            if (response != null)
            {
                using (var reader = new StreamReader(response, Encoding.UTF8))
                {
                    string res = reader.ReadToEnd();
                    if (res != null && res.Length > 0)
                    {
                        // JsonObject.Parse throws on text that is not a JSON object, and that
                        // exception propagates to the caller of RepairData.
                        JsonObject result = JsonObject.Parse(res);
                        ret = result.GetNamedString(valueID, string.Empty);
                    }
                }
            }
            return ret;
        }

        // /// <summary>   Parses the json job.   </summary>
        // /// <param name="response">    The response.   </param>
        // ///
        // /// <returns>   A JobDescription.    </returns>
        static JobDescription ParseJsonJob(Stream response)
        {
            // For a null or empty body the caller gets a new, unfilled JobDescription rather than
            // null, so it can read job.status without a null check.
            JobDescription ret = new JobDescription();
            if (response != null)
            {
                using (var reader = new StreamReader(response, Encoding.UTF8))
                {
                    string res = reader.ReadToEnd();
                    if (res != null && res.Length > 0)
                    {
                        JsonObject result = JsonObject.Parse(res);
                        ret = ParseJobDescription(result);
                    }
                }
            }
            return ret;
        }

        // /// <summary>   Parses a JSON results response.   </summary>
        // /// <param name="response">    The response.   </param>
        // ///
        // /// <returns>   The parsed JSON results response.    </returns>
        static ResultDescription ParseJsonResultsResponse(Stream response)
        {
            ResultDescription ret = new ResultDescription();
            if (response != null)
            {
                using (var reader = new StreamReader(response, Encoding.UTF8))
                {
                    string res = reader.ReadToEnd();
                    if (res != null && res.Length > 0)
                    {
                        JsonObject result = JsonObject.Parse(res);
                        // The job fields sit at the top level of the results reply, beside the
                        // original and repaired arrays.
                        ret.job = ParseJobDescription(result);
                        // Parse the original item (to know the size of the file and the properties of this model)
                        var original = result.GetNamedArray("original", null);
                        if (original != null)
                        {
                            // Only the first entry of each array is read.
                            var obj = original.GetObjectAt(0);
                            ret.original = ParseObjectDescription(obj);
                        }
                        var repaired = result.GetNamedArray("repaired", null);
                        if (repaired != null)
                        {
                            // Parse the repaired item (to know the size of the file and the properties of this model)
                            var obj = repaired.GetObjectAt(0);
                            ret.repaired = ParseObjectDescription(obj);
                        }
                    }
                }
            }
            return ret;
        }

        // /// <summary>   Parses an object description.   </summary>
        // /// <param name="result">  The result.  </param>
        // ///
        // /// <returns>   The parsed object description.   </returns>
        static ObjectDescription ParseObjectDescription(JsonObject result)
        {
            // Every measure arrives as a JSON string and is parsed with the invariant culture, so
            // "12.5" reads as 12.5 on any device locale; a missing key falls back to zero or
            // false. The flags use bool.Parse, which accepts "true" and "false" in any letter
            // case.
            return new ObjectDescription
            {
                fileuuid = result.GetNamedString("fileuuid", string.Empty),
                filemd5 = result.GetNamedString("filemd5", string.Empty),
                elapsedTime = result.GetNamedString("elapsedtime", string.Empty),
                minX = float.Parse(result.GetNamedString("minx", "0.0"), CultureInfo.InvariantCulture),
                minY = float.Parse(result.GetNamedString("miny", "0.0"), CultureInfo.InvariantCulture),
                minZ = float.Parse(result.GetNamedString("minz", "0.0"), CultureInfo.InvariantCulture),
                maxX = float.Parse(result.GetNamedString("maxx", "0.0"), CultureInfo.InvariantCulture),
                maxY = float.Parse(result.GetNamedString("maxy", "0.0"), CultureInfo.InvariantCulture),
                maxZ = float.Parse(result.GetNamedString("maxz", "0.0"), CultureInfo.InvariantCulture),
                sizeX = float.Parse(result.GetNamedString("sizex", "0.0"), CultureInfo.InvariantCulture),
                sizeY = float.Parse(result.GetNamedString("sizey", "0.0"), CultureInfo.InvariantCulture),
                sizeZ = float.Parse(result.GetNamedString("sizez", "0.0"), CultureInfo.InvariantCulture),
                faceCount = int.Parse(result.GetNamedString("facecount", "0"), CultureInfo.InvariantCulture),
                area = float.Parse(result.GetNamedString("area", "0.0"), CultureInfo.InvariantCulture),
                volume = float.Parse(result.GetNamedString("volume", "0.0"), CultureInfo.InvariantCulture),
                shellCount = int.Parse(result.GetNamedString("shellcount", "0"), CultureInfo.InvariantCulture),
                holeCount = int.Parse(result.GetNamedString("holecount", "0"), CultureInfo.InvariantCulture),
                isManifold = bool.Parse(result.GetNamedString("ismanifold", "false")),
                isNice = bool.Parse(result.GetNamedString("isnice", "false")),
                isOrientable = bool.Parse(result.GetNamedString("isorientable", "false")),
                fileSize = int.Parse(result.GetNamedString("filesize", "0"), CultureInfo.InvariantCulture),
            };
        }

        // /// <summary>   Parse job description.   </summary>
        // /// <param name="result">  The result.  </param>
        // ///
        // /// <returns>   A JobDescription.    </returns>
        static JobDescription ParseJobDescription(JsonObject result)
        {
            // Every field is read as a string and a missing key gives the empty string; the
            // polling depends on jobstatus and joberrmsg.
            return new JobDescription
            {
                uuid = result.GetNamedString("jobuuid", string.Empty),
                type = result.GetNamedString("jobtype", string.Empty),
                parameter = result.GetNamedString("jobparameter", string.Empty),
                status = result.GetNamedString("jobstatus", string.Empty),
                creationDate = result.GetNamedString("creationDate", string.Empty),
                lastChange = result.GetNamedString("lastchange", string.Empty),
                errmsg = result.GetNamedString("joberrmsg", string.Empty)
            };
        }


        #endregion

        #region IDisposable Support

        /// <summary>
        /// Follows the standard dispose pattern; the client and cancellation source are released
        /// only when called from Dispose with disposing true.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!m_Disposed)
            {
                if (disposing)
                {
                    m_HttpClient.Dispose();
                    m_CancellationSource.Dispose();
                }
                m_Disposed = true;
            }
        }

        // Public implementation of Dispose pattern callable by consumers. 
        public void Dispose()
        {
            // GC.SuppressFinalize is the standard last step of the public Dispose.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Cancel()
        {
            // Signals whichever source is current; a pending delay or HTTP call of a running
            // repair ends with TaskCanceledException, so the run returns null. Call
            // SetCancelationToken before starting another repair.
            if (m_CancellationSource != null)
                m_CancellationSource.Cancel();
        }

        #endregion
    }
}
