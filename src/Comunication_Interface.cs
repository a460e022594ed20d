/*
 * Sends JSON payloads to a service by HTTP POST and authenticates with a bearer token. The token
 * comes from the OAuth client-credentials grant unless the constructor gets a fixed one.
 * MakeRequest serializes the payload, calls getToken when no token is held, and posts to the base
 * or router endpoint. It returns a Service_Response or TNE_ResponseType carrying the status plus
 * the request and response text. getToken falls back to getToken_old when its own attempt fails.
 * Both token methods clear the shared token fields on failure, so the next MakeRequest asks for a
 * new token.
 */
using System;
using System.Linq;
using System.Text;
using CalvaFenCommon;
using System.Net;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace CalvaFen
{
    public class Comunication_Interface : IDisposable
    {
        /// <summary>
        /// The three endpoints are stored without a trailing slash and are later joined to paths
        /// with a single "/".
        /// </summary>
        private string mBaseEndpoint = "";
        private string mAuthEndpoint = "";
        private string mRouterEndpoint = "";
        private string mClient_ID = "";
        private string mClient_Secret = "";
        /// <summary>
        /// Sent as the bearer value on every MakeRequest; an empty string means no token is held
        /// and triggers a fetch unless mFixedToken is set.
        /// </summary>
        private string mToken = "";
        /// <summary>
        /// True when the constructor received a non-empty fixed token; MakeRequest then skips both
        /// the initial token fetch and the 401/403 refresh.
        /// </summary>
        private bool mFixedToken = false;
        /// <summary>
        /// Holds expires_in from the last successful token response; reset to 0 on any token
        /// failure.
        /// </summary>
        private int mTokenDuration = 0;
        /// <summary>
        /// Set to the token request time on success and reset to DateTime.MinValue on failure.
        /// </summary>
        private DateTime mLastTokenRequest = DateTime.MinValue;
        /// <summary>
        /// When true, MakeRequest adds an X-OriginalHash header with the MD5 of the exact body
        /// bytes.
        /// </summary>
        private bool mCreateHash = false;

        /// <summary>
        /// Every string argument must be non-null, since EndsWith or Length is called on each
        /// endpoint and on clientFixedToken.
        /// </summary>
        public Comunication_Interface(string baseEndPoint, string authEndPoint, string routerEndpoint, string client_ID, string client_Secret, string clientFixedToken, bool createHash)
        {
            // Only one trailing slash is removed, so "host/api/" becomes "host/api" but
            // "host/api//" becomes "host/api/".
            if (baseEndPoint.EndsWith("/"))
                baseEndPoint = baseEndPoint.Substring(0, baseEndPoint.Length - 1);
            if (authEndPoint.EndsWith("/"))
                authEndPoint = authEndPoint.Substring(0, authEndPoint.Length - 1);
            if (routerEndpoint.EndsWith("/"))
                routerEndpoint = routerEndpoint.Substring(0, routerEndpoint.Length - 1);

            mAuthEndpoint = authEndPoint;
            mBaseEndpoint = baseEndPoint;
            mRouterEndpoint = routerEndpoint;
            mClient_ID = client_ID;
            mClient_Secret = client_Secret;
            // A non-empty clientFixedToken both becomes the token and disables fetching, so
            // client_ID and client_Secret are then never used.
            mFixedToken = clientFixedToken.Length > 0;
            mToken = clientFixedToken;
            mCreateHash = createHash;
        }

        /// <summary>
        /// Returns true when this form-body request or the getToken_old fallback stores a new
        /// token; on failure both leave mToken empty and log the error.
        /// </summary>
        public Boolean getToken()
        {
            // ServicePointManager settings apply to the whole process, so they are set before the
            // first connection is opened.
            SetServicePointManager();
            Boolean retVal = false;

            string myEndPoint = String.Format("{0}/token", mAuthEndpoint);
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(myEndPoint);
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";
            req.UserAgent = "Jalridor";

            // Credentials go in a Basic header as base64 of UTF-8 "id:secret"; for id "a" and
            // secret "b" the header value is "Basic YTpi".
            String plainCredentials = String.Format("{0}:{1}", mClient_ID, mClient_Secret);
            String base64Credentials =  Convert.ToBase64String(Encoding.UTF8.GetBytes(plainCredentials));
            String basicAuthorizationHeader = String.Format("Authorization: Basic {0}", base64Credentials);
            req.Headers.Add(basicAuthorizationHeader);
            req.Headers.Add("Cache-Control: no-cache");
            req.Accept = "*/*";
            req.KeepAlive = true;

            WebResponse resp = null;
            string enc_json = "";
            try
            {
                using (Stream os = req.GetRequestStream())
                {
                
                    StreamWriter writer = new StreamWriter(os);
                    // The grant is sent as the form body; closing the writer flushes it into the
                    // request stream before GetResponse.
                    writer.Write("grant_type=client_credentials");
                    writer.Close();
                }
                resp = req.GetResponse();
                Stream respStream = resp.GetResponseStream();
                StreamReader sr = new StreamReader(respStream, Encoding.UTF8);
                enc_json = sr.ReadToEnd();
                sr.Dispose();
                respStream.Close();
                // Every "null" substring becomes an empty JSON string, so string members sent as
                // null arrive as "" instead of null.
                enc_json = enc_json.Replace("null", "\"\"");

                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(TokenResponse));
                MemoryStream mStreamResponse = new MemoryStream(Encoding.UTF8.GetBytes(enc_json));
                TokenResponse Response = (TokenResponse)ser.ReadObject(mStreamResponse);
                mTokenDuration = Response.expires_in;
                mToken = Response.access_token;
                // The stored request time is one second earlier than now, so any expiry worked out
                // from it falls early rather than late.
                mLastTokenRequest = DateTime.Now.AddSeconds(-1);
                retVal = true;
            }
            catch (WebException ex)
            {
                // Clearing the token makes the next MakeRequest see an empty mToken and fetch
                // again.
                mToken = "";
                mTokenDuration = 0;
                mLastTokenRequest = DateTime.MinValue;
                if (ex.Response != null)
                {
                    WebResponse errorResponse = ex.Response;
                    Stream respStream = errorResponse.GetResponseStream();
                    StreamReader sr = new StreamReader(respStream, Encoding.UTF8);
                    String enc_jsonError = sr.ReadToEnd();
                    respStream.Close();
                    // The error body is cleaned and parsed for its "error" member; if that parse
                    // throws, the raw cleaned text is logged instead.
                    enc_jsonError = StatUtils.ReplaceUnicodeChars(enc_jsonError);
                    enc_jsonError = enc_jsonError.Replace("null", "");
                    try
                    {
                        DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(TokenErrorResponse));
                        MemoryStream mStreamResponse = new MemoryStream(Encoding.UTF8.GetBytes(enc_jsonError));
                        TokenErrorResponse Response = (TokenErrorResponse)ser.ReadObject(mStreamResponse);
                        MainMod.WriteEventLog(ex, "JalridorTabacoComSrv", "GetToken", String.Format("GetReponse JsonError {0}", Response.error), System.Diagnostics.EventLogEntryType.Error);
                    }
                    catch(Exception) 
                    {
                        MainMod.WriteEventLog(ex, "JalridorTabacoComSrv", "GetToken", String.Format("GetReponse NotJsonError {0}", enc_jsonError), System.Diagnostics.EventLogEntryType.Error);
                    }
                }
                else
                {
                    mToken = "";
                    mTokenDuration = 0;
                    mLastTokenRequest = DateTime.MinValue;
                    MainMod.WriteEventLog(ex, "JalridorTabacoComSrv", "GetToken", "GetResponse (No Response Stream)", System.Diagnostics.EventLogEntryType.Error);
                }
            }
            catch (Exception ex)
            {
                mToken = "";
                mTokenDuration = 0;
                mLastTokenRequest = DateTime.MinValue;
               MainMod.WriteEventLog(ex, "JalridorTabacoComSrv", "GetToken", "GetResponse (General Exception)", System.Diagnostics.EventLogEntryType.Error);
            }

            // Runs only after this attempt has failed and cleared the token fields; the overall
            // result is true if either attempt succeeds.
            if (!retVal)
            {
                retVal = getToken_old();
            }

            return retVal;
        }

        /// <summary>
        /// Same token exchange as getToken, but grant_type goes in the query string, no body or
        /// Cache-Control header is sent, and SetServicePointManager is not called, so whatever
        /// protocol settings are already in place apply.
        /// </summary>
        public Boolean getToken_old()
        {
            Boolean retVal = false;

            string myEndPoint = String.Format("{0}/token?grant_type=client_credentials", mAuthEndpoint);
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(myEndPoint);
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";
            req.UserAgent = "Jalridor";

            String plainCredentials = String.Format("{0}:{1}", mClient_ID, mClient_Secret);
            String base64Credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(plainCredentials));
            String basicAuthorizationHeader = String.Format("Authorization: Basic {0}", base64Credentials);
            req.Headers.Add(basicAuthorizationHeader);
            req.Accept = "*/*";
            req.KeepAlive = true;

            WebResponse resp = null;
            string enc_json = "";
            try
            {
                // No request stream is written, so the POST goes out with an empty body.
                resp = req.GetResponse();
                Stream respStream = resp.GetResponseStream();
                StreamReader sr = new StreamReader(respStream, Encoding.UTF8);
                enc_json = sr.ReadToEnd();
                sr.Dispose();
                respStream.Close();
                enc_json = enc_json.Replace("null", "\"\"");

                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(TokenResponse));
                MemoryStream mStreamResponse = new MemoryStream(Encoding.UTF8.GetBytes(enc_json));
                TokenResponse Response = (TokenResponse)ser.ReadObject(mStreamResponse);
                mTokenDuration = Response.expires_in;
                mToken = Response.access_token;
                mLastTokenRequest = DateTime.Now.AddSeconds(-1);
                retVal = true;
            }
            catch (WebException ex)
            {
                mToken = "";
                mTokenDuration = 0;
                mLastTokenRequest = DateTime.MinValue;

                if (ex.Response != null)
                {
                    WebResponse errorResponse = ex.Response;
                    Stream respStream = errorResponse.GetResponseStream();
                    StreamReader sr = new StreamReader(respStream, Encoding.UTF8);
                    String enc_jsonError = sr.ReadToEnd();
                    respStream.Close();
                    enc_jsonError = StatUtils.ReplaceUnicodeChars(enc_jsonError);
                    enc_jsonError = enc_jsonError.Replace("null", "");
                    try
                    {
                        DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(TokenErrorResponse));
                        MemoryStream mStreamResponse = new MemoryStream(Encoding.UTF8.GetBytes(enc_jsonError));
                        TokenErrorResponse Response = (TokenErrorResponse)ser.ReadObject(mStreamResponse);
                        
                        MainMod.WriteEventLog(ex, "JalridorTabacoComSrv", "GetToken", String.Format("GetReponse JsonError {0}", Response.error), System.Diagnostics.EventLogEntryType.Error);
                    }
                    catch (Exception)
                    {
                        MainMod.WriteEventLog(ex, "JalridorTabacoComSrv", "GetToken", String.Format("GetReponse NotJsonError {0}", enc_jsonError), System.Diagnostics.EventLogEntryType.Error);
                    }
                }
                else
                {
                    mToken = "";
                    mTokenDuration = 0;
                    mLastTokenRequest = DateTime.MinValue;
                    MainMod.WriteEventLog(ex, "JalridorTabacoComSrv", "GetToken", "GetResponse (No Response Stream)", System.Diagnostics.EventLogEntryType.Error);
                }
            }
            catch (Exception ex)
            {
                mToken = "";
                mTokenDuration = 0;
                mLastTokenRequest = DateTime.MinValue;
                MainMod.WriteEventLog(ex, "JalridorTabacoComSrv", "GetToken", "GetResponse (General Exception)", System.Diagnostics.EventLogEntryType.Error);
            }

            return retVal;
        }

        /// <summary>
        /// Posts to the base endpoint and returns a Service_Response.
        /// </summary>
        public object MakeRequest(string endpoint, object json_Data)
        {
            return MakeRequest(endpoint, json_Data, false, typeof(Service_Response));
        }

        public object MakeRequest(string endpoint, object json_Data, 
            Boolean useRouterAddress)
        {
            return MakeRequest(endpoint, json_Data, useRouterAddress, typeof(Service_Response));
        }


        /// <summary>
        /// Serializes json_Data, posts it with the current bearer token, and returns a
        /// TNE_ResponseType when returnType is exactly that type; any other type gives a
        /// Service_Response. Errors are not thrown but reported through Exception and
        /// ExceptionMessage on the returned object.
        /// </summary>
        public object MakeRequest(string endPoint, object json_Data, 
            Boolean useRouterAddress, Type returnType)
        {
            Service_Response mServiceResponse = new Service_Response();
            TNE_ResponseType mTNEServiceResponse = new TNE_ResponseType();
            string msg_request = "";
            string msg_response = "";
            string enc_json = "";
            string enc_json_Data = "";
            MemoryStream mStreamRequest = new MemoryStream();
            string md5String = null;

            // json_Data is serialized with its runtime type, so a null payload throws here before
            // any network call.
            DataContractJsonSerializer data_ser = new DataContractJsonSerializer(json_Data.GetType());
            data_ser.WriteObject(mStreamRequest, json_Data);
            mStreamRequest.Position = 0;
            StreamReader sr1 = new StreamReader(mStreamRequest);
            enc_json_Data = sr1.ReadToEnd();
            sr1.Close();
            mStreamRequest.Flush();
            mStreamRequest.Dispose();

            enc_json_Data = MainMod.CheckIso8859_15Strings(enc_json_Data);

            SetServicePointManager();
            // One leading slash is dropped so the join below adds exactly one; with base "x/api",
            // "/orders" posts to "x/api/orders".
            if (endPoint.StartsWith("/"))
            {
                endPoint = endPoint.Substring(1);
            }

            // Permits one token refresh on a 401 or 403 and is cleared before that refresh, so a
            // second 401 or 403 is returned to the caller.
            Boolean doTokenRequest = true;
            if (!mFixedToken)
            {
                // verifica se tem token válido
                if (mToken.Length == 0)
                {
                    // The result is not checked; on failure mToken stays empty and the request
                    // goes out with "Bearer " alone.
                    getToken(); // request token
                }
            }
            else
            {
                doTokenRequest = false;
            }

            string serviceEndPoint = "";
            // An empty endPoint posts to the chosen root itself; useRouterAddress picks
            // mRouterEndpoint instead of mBaseEndpoint.
            if (!useRouterAddress)
            {
                if (endPoint.Length > 0)
                {
                    serviceEndPoint = String.Format("{0}/{1}", mBaseEndpoint, endPoint);
                }
                else
                {
                    serviceEndPoint = mBaseEndpoint;
                }
            }
            else
            {
                if (endPoint.Length > 0)
                {
                    serviceEndPoint = String.Format("{0}/{1}", mRouterEndpoint, endPoint);
                }
                else
                {
                    serviceEndPoint = mRouterEndpoint;
                }
            }

            // Runs once and leaves by the break at the end; only a continue from the auth handling
            // below repeats the request.
            while (true)
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(serviceEndPoint);
                req.Method = "POST";
                req.Accept = "application/json";
                req.ContentType = "application/json";
                req.UserAgent = "Jalridor";
                // The header is rebuilt on each pass so that a retry carries the token fetched by
                // getToken.
                req.Headers.Add("Authorization", String.Format("Bearer {0}", mToken));

                // envia o texto verificado, o mesmo do hash e do log
                byte[] body = Encoding.UTF8.GetBytes(enc_json_Data);

                if (mCreateHash)
                {
                    // The hash covers exactly the bytes written to the request stream, so the
                    // receiver can check the body it got.
                    System.Security.Cryptography.MD5 md5Hash = System.Security.Cryptography.MD5.Create();
                    byte[] hash = md5Hash.ComputeHash(body);

                    StringBuilder sb = new StringBuilder();
                    foreach (byte b in hash)
                    {
                        // Each byte becomes two lowercase hex digits, such as 0x0A to "0a", giving
                        // 32 characters for the 16-byte MD5.
                        sb.Append(b.ToString("x2"));
                    }

                    md5String = sb.ToString();

                    req.Headers.Add("X-OriginalHash", md5String);
                }


                HttpWebResponse resp = null;
                try
                {
                    using (Stream os = req.GetRequestStream())
                    {
                        os.Write(body, 0, body.Length);
                    }
                    resp = (HttpWebResponse)req.GetResponse();
                    Stream respStream = resp.GetResponseStream();
                    StreamReader sr = new StreamReader(respStream, Encoding.UTF8);
                    enc_json = sr.ReadToEnd();
                    sr.Dispose();
                    respStream.Close();
                    // Same "null" to "" rewrite as in getToken, which keeps the Status.Trim()
                    // calls below from meeting a null sent as JSON null.
                    enc_json = enc_json.Replace("null", "\"\"");

                    DataContractJsonSerializer mSer;
                    if (returnType.Equals(typeof(TNE_ResponseType)))
                    {
                        mSer = new DataContractJsonSerializer(typeof(TNE_ResponseType));
                    }
                    else
                    {
                        mSer = new DataContractJsonSerializer(typeof(Service_Response));
                    }
                    MemoryStream mStreamResponse = new MemoryStream(Encoding.UTF8.GetBytes(enc_json));
                    if (returnType.Equals(typeof(TNE_ResponseType)))
                    {
                        mTNEServiceResponse = (TNE_ResponseType)mSer.ReadObject(mStreamResponse);
                        // A blank Status in the body is replaced by the numeric HTTP status; a 200
                        // response gives "200".
                        if (mTNEServiceResponse.Status.Trim().Equals(""))
                        {
                            mTNEServiceResponse.Status = ((int)resp.StatusCode).ToString();
                        }
                    }
                    else
                    {
                        mServiceResponse = (Service_Response)mSer.ReadObject(mStreamResponse);
                        if (mServiceResponse.Status.Trim().Equals(""))
                        {
                            mServiceResponse.Status = ((int)resp.StatusCode).ToString();
                        }
                    }
                    msg_request = enc_json_Data;
                    msg_response = enc_json;
                    try
                    {
                        mStreamRequest.Flush();
                        mStreamRequest.Dispose();
                    }
                    catch
                    {
                    }
                }
                catch (WebException ex) when (ex.Response != null)
                {
                    // Only WebExceptions that carry a response get here; those without one, such
                    // as connection failures, fall to the general catch below.
                    HttpWebResponse errorResponse = (HttpWebResponse)ex.Response;
                    Stream respStream = errorResponse.GetResponseStream();
                    StreamReader sr = new StreamReader(respStream, Encoding.UTF8);
                    String enc_json_error = sr.ReadToEnd();
                    respStream.Close();
                    msg_request = enc_json_Data;
                    msg_response = enc_json_error;

                    try
                    {
                        Service_Response sSRes = new Service_Response();
                        TNE_ResponseType mTNESSRes = new TNE_ResponseType();
                        DataContractJsonSerializer errSer;
                        MemoryStream mStreamResponse = new MemoryStream(Encoding.UTF8.GetBytes(enc_json_error));
                        if (returnType.Equals(typeof(TNE_ResponseType)))
                        {
                            errSer = new DataContractJsonSerializer(typeof(TNE_ResponseType));
                            mTNESSRes = (TNE_ResponseType)errSer.ReadObject(mStreamResponse);
                        }
                        else
                        {
                            errSer = new DataContractJsonSerializer(typeof(Service_Response));
                            sSRes = (Service_Response)errSer.ReadObject(mStreamResponse);
                        }


                        msg_request = enc_json_Data;
                        msg_response = enc_json_error;

                        try
                        {
                            // On 401 or 403 with a refresh still allowed, a new token is fetched
                            // and the whole request is sent again.
                            if (errorResponse.StatusCode == HttpStatusCode.Unauthorized || errorResponse.StatusCode == HttpStatusCode.Forbidden)
                            {
                                // faz novo request otoken
                                if (doTokenRequest)
                                {
                                    doTokenRequest = false;
                                    getToken();
                                    continue;
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // Runs only if the status check above throws, and refreshes whenever
                            // the error body mentions "token", regardless of doTokenRequest.
                            if (enc_json_error.ToLower().Contains("token"))
                            {
                                getToken();
                                continue;
                            }
                        }

                        // Without Trim here, a Status of spaces is kept; only an exactly empty
                        // Status becomes the HTTP code, such as "400".
                        if (returnType.Equals(typeof(TNE_ResponseType)))
                        {
                            if (mTNESSRes.Status.Equals(""))
                            {
                                mTNESSRes.Status = ((int)errorResponse.StatusCode).ToString();
                            }
                            mTNEServiceResponse = mTNESSRes;
                        }
                        else
                        {
                            if (sSRes.Status.Equals(""))
                            {
                                sSRes.Status = ((int)errorResponse.StatusCode).ToString();
                            }
                            mServiceResponse = sSRes;
                        }
                    }
                    catch
                    {
                        // An error body that is not valid JSON for the chosen type becomes
                        // ExceptionMessage with its double quotes removed.
                        enc_json_error = StatUtils.ReplaceUnicodeChars(enc_json_error);
                        enc_json_error = enc_json_error.Replace("\"", "");
                        if (returnType.Equals(typeof(TNE_ResponseType)))
                        {
                            mTNEServiceResponse.Exception = true;
                            mTNEServiceResponse.ExceptionMessage = enc_json_error;
                        }
                        else
                        {
                            mServiceResponse.Exception = true;
                            mServiceResponse.ExceptionMessage = enc_json_error;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Transport failures, serialization failures and WebExceptions without a
                    // response end here with the exception message only.
                    if (returnType.Equals(typeof(TNE_ResponseType)))
                    {
                        mTNEServiceResponse.Exception = true;
                        mTNEServiceResponse.ExceptionMessage = ex.Message;
                    }
                    else
                    {
                        mServiceResponse.Exception = true;
                        mServiceResponse.ExceptionMessage = ex.Message;
                    }
                }
                
                // Reached after success and after every error that did not retry, so at most one
                // extra pass happens per 401/403 refresh.
                break;
            }

            // Request and Response hold the sent JSON and the raw reply; they stay empty if no
            // response was ever read.
            if (returnType.Equals(typeof(TNE_ResponseType)))
            {
                mTNEServiceResponse.Request = msg_request;
                mTNEServiceResponse.Response = msg_response;
                return mTNEServiceResponse;
            }
            else
            {
                mServiceResponse.Request = msg_request;
                mServiceResponse.Response = msg_response;
                return mServiceResponse;
            }
        }

        /// <summary>
        /// Changes process-wide settings, so every HttpWebRequest in the application is affected,
        /// not only this instance's.
        /// </summary>
        private void SetServicePointManager()
        {
            // Assigning Tls first and then OR-ing Tls12 gives Tls | Tls12 and overwrites any
            // protocol set elsewhere.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls;
            try
            {
                // Ignore any exceptions in here because .NET 4.0 doesn't have this SecurityProtocolType so it'll throw, but it'll then fall back to the defaults above which are what
                // .NET 4.0 should use in the first place
                System.Net.ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            }
            catch (Exception)
            {
            }

            // aceita apenas certificados ssl válidos
            System.Net.ServicePointManager.ServerCertificateValidationCallback =
             delegate( Object sender1, System.Security.Cryptography.X509Certificates.X509Certificate certificate, 
                      System.Security.Cryptography.X509Certificates.X509Chain chain, 
                      System.Net.Security.SslPolicyErrors sslPolicyErrors) 
            {
                // Each call replaces any earlier global validation callback with this one.
                return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
            };
        }

        #region IDisposable Members

        /// <summary>
        /// Nothing to release, since all streams and requests are local to each call.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        /// <summary>
        /// All members are optional, so a response without expires_in leaves mTokenDuration at 0.
        /// </summary>
        [DataContract()]
        private class TokenResponse
        {
            [DataMember(EmitDefaultValue=false, IsRequired = false)]
            public string access_token { get; set; }
            [DataMember(EmitDefaultValue = false, IsRequired = false)]
            public int expires_in { get; set; }
            [DataMember(EmitDefaultValue = false, IsRequired = false)]
            public string token_type { get; set; }
        }

        /// <summary>
        /// Only the error member is read, and only to be written to the event log.
        /// </summary>
        [DataContract]
        private class TokenErrorResponse
        {
            [DataMember]
            public string error { get; set; }
        }
    }
}
