/*
 * Builds a parsed result from an HttpResponse. The constructor copies the request metadata,
 * deserializes the JSON body into a dictionary and reads its known top-level keys, then CheckError
 * classifies the outcome into Error. Resources are stored either as a list of dictionaries or as a
 * list of strings, with the other left null, depending on the type of the first element.
 * AppendStandardResponseData then copies status, errors, exception and messages into a dictionary
 * the caller supplies.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using FENREREN.Core.Utils;
using FENREREN.Lib.JsonUtil;

namespace FENREREN.Core.Network
{
	[Serializable]
	public class ResponseData : FENRERENSerializableData
	{
		protected void GetObjectData(SerializationInfo info, StreamingContext context) {
				base.GetObjectData(info, context);
		}
		/// <summary>
		/// These are the JSON keys read from the top level of the body, and MESSAGES is reused as
		/// an output key in AppendStandardResponseData.
		/// </summary>
		private const string STATUS_CODE = "statusCode";
		private const string RESOURCES = "resources";
		private const string ERROR = "errorMessages";
		private const string MESSAGES = "messages";
		private const string NEXT_PAGE = "nextPage";

		public HttpContent contentInfo {get; set;}
		public int statusCode { get; set; }
		public List<string> errorMessages { get; set; }
		public List<Dictionary<string, object>> resources { get; set; }
		/// <summary>
		/// Filled only when resources arrive as plain strings, and in that case resources is set to
		/// null.
		/// </summary>
		public List<string> resourceStrings { get; set; }
		public List<Dictionary<string, object>> messages { get; set; }
		public string nextPage { get; set; }
		public string requestException { get; set; }
		/// <summary>
		/// Stays null when no rule in CheckError fires, for example on a 200 with no exception text
		/// and no error messages.
		/// </summary>
		public FENRERENError Error { get; set; }

		public ResponseData(HttpResponse response)
		{
			// A null response leaves every property at its default, so statusCode is 0 and Error
			// is null.
			if (response != null)
			{
				//save content info
				contentInfo = new HttpContent();
				contentInfo.Content_type = response.Content_type;
				contentInfo.Method = response.Method;
				contentInfo.Path = response.Path;
				requestException = response.Exception;

				// A null or empty body skips parsing, but CheckError below still runs, so
				// transport failures are still classified.
				if (response.Text != null && response.Text != string.Empty)
                {
                    Dictionary<string, object> response_root = JsonUtil.Deserialize(response.Text);
                    if (response_root != null)
                    {
                        if (response_root.ContainsKey(STATUS_CODE))
                        {
                            // Convert.ToInt32 accepts whatever numeric type the parser produced,
                            // for example a long 201 becomes 201.
                            statusCode = Convert.ToInt32(response_root[STATUS_CODE]);
                        }
                        if (response_root.ContainsKey(ERROR))
                        {
                            errorMessages = (response_root[ERROR] as List<object>).ConvertAll(x => Convert.ToString(x));
                        }
                        if (response_root.ContainsKey(RESOURCES))
                        {
                            try
                            {
                                List<object> tmpList = response_root[RESOURCES] as List<object>;
                                // The branch is chosen from the first element only. An empty list
                                // takes the dictionary branch, which gives an empty resources
                                // list. A mixed list such as [{...}, "a"] fails the cast inside
                                // ConvertAll and ends up in the catch.
                                if (tmpList.Count==0 || tmpList[0].GetType() == typeof(Dictionary<string,object>))
                                {
                                    resources = (response_root[RESOURCES] as List<object>).ConvertAll(x => (Dictionary<string, object>)x);
                                    resourceStrings = null;
                                }
                                else
                                {
                                    resourceStrings = (response_root[RESOURCES] as List<object>).ConvertAll(x => (string)x);
                                    resources = null;
                                }
                                
                            }
                            catch (InvalidCastException e)
                            {
								// After a failed cast both resource properties keep their earlier
								// values, and the added error message can make CheckError report
								// OTHER_ERROR_CODE when the status is neither 500 nor 404.
								Logger.E("ResponseData: Unexpected resource type encountered, unable to process resources attribute");
								this.AddErrorMessage("Unexpected resource type encountered, unable to process resources attribute");
								Logger.E(e.ToString());
                            }
                            
                        }
                        if (response_root.ContainsKey(MESSAGES))
                        {
                            messages = (response_root[MESSAGES] as List<object>).ConvertAll(x => (Dictionary<string, object>)x);
                        }
                        if (response_root.ContainsKey(NEXT_PAGE))
                        {
                            nextPage = (string)response_root[NEXT_PAGE];
                        }
                    }
				}
				// Must run after parsing, because CheckError reads errorMessages.
				CheckError(response);
			}
		}

		internal ResponseData(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		
		/// <summary>
		/// Also returns true when resources arrived as strings, since resources is then null.
		/// </summary>
		public bool IsResourcesEmpty()
		{
			return resources == null || resources.Count == 0;
		}

		/// <summary>
		/// Rules are tried in this order: a 500 is mapped by its exception text, a 404 clears the
		/// error, then any exception text or error message applies, and finally any status outside
		/// 200/201/202/204. For example, a 400 with neither gives an error built from
		/// response.Message, and a 200 with errorMessages ["x"] gives OTHER_ERROR_CODE.
		/// </summary>
		private void CheckError(HttpResponse response)
		{
			if (response != null)
			{
				string exceptionMsg = response.Exception;

				// check HTTP Error
				if (response.Status == 500)
				{
					// Matches are exact and case-sensitive, and any other text falls through to
					// INTERNAL_SERVER_ERROR.
					if (!string.IsNullOrEmpty(exceptionMsg) && exceptionMsg.Equals("NotReachable")) {
						Error = FENRERENError.NETWORK_NOT_REACHABLE_ERROR;
					} else if (!string.IsNullOrEmpty(exceptionMsg) && exceptionMsg.Equals("Maxmium size of custom field is 64kB")) {
						Error = FENRERENError.EXCEED_CUSTOM_MAX_SIZE_ERROR;
					} else if (!string.IsNullOrEmpty(exceptionMsg) && exceptionMsg.Equals("The authentication or decryption has failed.")) {
						Error = FENRERENError.AUTHENTICATION_EXCEPTION_ERROR;
					} else {
						Error = FENRERENError.INTERNAL_SERVER_ERROR;
					}
				}
				else if (response.Status == 404) {
					// A 404 yields no error even when error messages or exception text are
					// present.
					Error = null;
				}
				else if (!string.IsNullOrEmpty(exceptionMsg) || (errorMessages != null && errorMessages.Count > 0)) {
					Error = new FENRERENError(FENRERENError.Code.OTHER_ERROR_CODE, errorMessages, exceptionMsg);
				}
                else if (response.Status != 200 && response.Status != 201 && response.Status != 202 && response.Status != 204)
				{
					Error = new FENRERENError(FENRERENError.Code.OTHER_ERROR_CODE, response.Message, (string)null);
				}
			}
		}

		/// <summary>
		/// Existing keys in dict are overwritten. Status is always written as a string, for example
		/// "0" when the body had no statusCode, while the other entries are added only when they
		/// are non-null.
		/// </summary>
		public static void AppendStandardResponseData(Dictionary<string, object> dict, ResponseData responseData)
		{
			if (responseData == null) 
			{
				throw new ArgumentNullException("ResponseData");
			}

			dict["status"] = responseData.statusCode.ToString();

			if (responseData.errorMessages != null) 
			{
				dict["error"] = responseData.errorMessages;
			}

			if (responseData.requestException != null) 
			{
				dict["exception"] = responseData.requestException;
			}

			if (responseData.messages != null) {
				dict[MESSAGES] = responseData.messages;
			}
		}

		/// <summary>
		/// The list is created on the first call, so errorMessages can stay null until something is
		/// added.
		/// </summary>
		internal void AddErrorMessage(string value)
		{
			if (errorMessages == null)
                errorMessages = new List<string>();
			errorMessages.Add(value);
		}
	}
}
