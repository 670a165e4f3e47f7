using System;
using System.Collections.Generic;

namespace FENREREN.Core
{
    /// <summary>
    /// Fenreren error.
    /// </summary>
    /// This is a standard error type from error calls. Please follow the ErrorCode.
    /// Messages can be changed as internal process and does not guarantee consistency.
    /// Request Exception wraps the error from requested resource.
    /// Such as www responses or other libraries.
    public class FENRERENError
    {
        /// <summary>
        /// Error code as the types of the errors.
        /// </summary>
        public enum Code
        {
            /// <summary>
            /// Only the first four codes are pinned; the next ones count up from 4, so MISSING_KEYS
            /// is 5 through CROSS_DOMAIN_POLICY_EXCEPTION at 11. Adding a member in that run
            /// renumbers the ones after it.
            /// </summary>
            MISSING_USERID_CODE = 1,
            MISSING_CALLBACK_CODE = 2,
            INTERNAL_SERVER_ERROR_CODE = 3,
            NETWORK_NOT_REACHABLE_CODE = 4,
            MISSING_KEYS,
            INVALID_KEYS,
            NO_MORE_ITEMS,
            EXCEED_CUSTOM_MAX_SIZE,
            USER_EXIST_WITH_IDENTITY,
            AUTHENTICATION_EXCEPTION,
            CROSS_DOMAIN_POLICY_EXCEPTION,
			OTHER_ERROR_CODE = 99
        }

        // Messages
        internal static readonly string EMPTY_CURRENCY_BANK_MESSAGE = "Currency Bank is empty";
		internal static readonly string MISSING_USERID_MESSAGE = "Missing fenreren user id. Please get user id by using UserTrackingManager";
		internal static readonly string MISSING_CALLBACK_MESSAGE = "Missing callback";
		internal static readonly string INTERNAL_SERVER_ERROR_MESSAGE = "Internal server error occurred";
        /// <summary>
        /// Asset.GetAllHelper matches this text to detect the end of a page walk, so changing it
        /// breaks that check.
        /// </summary>
        internal static readonly string MAX_NUMBER_OF_ITEMS_REACHED = "Reached the end of the list of the request items";
        internal static readonly string NETWORK_NOT_REACHABLE_MESSAGE = "Network not reachable";
        internal static readonly string MISSING_KEYS_MESSAGE = "Keys are missing";
        internal static readonly string INVALID_KEYS_MESSAGE = "Keys are invalid";
        internal static readonly string EXCEED_CUSTOM_MAX_SIZE_MESSAGE = "Maxmium size of custom field is 64kB";
        internal static readonly string USER_EXIST_WITH_IDENTITY_MESSAGE = "User already exists with the provided identity information";
        internal static readonly string AUTHENTICATION_EXCEPTION_MESSAGE = "The authentication or decryption has failed due to invalid certificate.";
        internal static readonly string CROSS_DOMAIN_EXCEPTION_MESSAGE = "No valid crossdomain policy was found.";

       
        // Common Errors
        internal static readonly FENRERENError MISSING_USERID_ERROR =
            new FENRERENError(Code.MISSING_USERID_CODE, MISSING_USERID_MESSAGE);
        /// <summary>
        /// These shared errors are single static instances; ConcatFENRERENError adds to the Messages
        /// of the first error it is given, so passing one of these would change it for every later
        /// user.
        /// </summary>
        internal static readonly FENRERENError MISSING_CALLBACK_ERROR =
            new FENRERENError(Code.MISSING_CALLBACK_CODE, MISSING_CALLBACK_MESSAGE);
        internal static readonly FENRERENError INTERNAL_SERVER_ERROR =
    		new FENRERENError(Code.INTERNAL_SERVER_ERROR_CODE, INTERNAL_SERVER_ERROR_MESSAGE);
        internal static readonly FENRERENError NETWORK_NOT_REACHABLE_ERROR =
            new FENRERENError(Code.NETWORK_NOT_REACHABLE_CODE, NETWORK_NOT_REACHABLE_MESSAGE);
        internal static readonly FENRERENError MISSING_KEYS_ERROR =
            new FENRERENError(Code.MISSING_KEYS, MISSING_KEYS_MESSAGE);
        internal static readonly FENRERENError INVALID_KEYS_ERROR =
            new FENRERENError(Code.INVALID_KEYS, INVALID_KEYS_MESSAGE);
        internal static readonly FENRERENError NO_MORE_ITEMS_ERROR =
            new FENRERENError(Code.NO_MORE_ITEMS, MAX_NUMBER_OF_ITEMS_REACHED);
        internal static readonly FENRERENError EXCEED_CUSTOM_MAX_SIZE_ERROR =
            new FENRERENError(Code.EXCEED_CUSTOM_MAX_SIZE, EXCEED_CUSTOM_MAX_SIZE_MESSAGE);
        internal static readonly FENRERENError USER_EXIST_WITH_IDENTITY_ERROR =
            new FENRERENError(Code.USER_EXIST_WITH_IDENTITY, USER_EXIST_WITH_IDENTITY_MESSAGE);
        internal static readonly FENRERENError AUTHENTICATION_EXCEPTION_ERROR =
            new FENRERENError(Code.AUTHENTICATION_EXCEPTION, AUTHENTICATION_EXCEPTION_MESSAGE);
        internal static readonly FENRERENError CROSS_DOMAIN_EXCEPTION_ERROR =
            new FENRERENError(Code.CROSS_DOMAIN_POLICY_EXCEPTION, CROSS_DOMAIN_EXCEPTION_MESSAGE);

        /// <summary>
        /// Gets the error code.
        /// </summary>
        /// <value>The error code.</value>
        public Code ErrorCode { get; private set; }

        /// <summary>
        /// Gets the messages.
        /// </summary>
        /// <value>The messages.</value>
        public List<string> Messages { get; internal set; }

        /// <summary>
        /// Gets the request exception.
        /// </summary>
        /// <value>The request exception.</value>
        public string RequestException { get; internal set; }

        internal FENRERENError(string message) : this(Code.OTHER_ERROR_CODE, message)
        {
        }

        /// <summary>
        /// A null message gives a null Messages list, not an empty one, so readers must check for
        /// null.
        /// </summary>
        internal FENRERENError(Code errorCode = Code.OTHER_ERROR_CODE, string message = null,
			string requestException = null) :
            this (errorCode, (message == null) ? null : new List<string>() { message }, requestException)
        {
        }

        internal FENRERENError(Code errorCode = Code.OTHER_ERROR_CODE, List<string> messages = null,
			string requestException = null)
        {
            ErrorCode = errorCode;
            Messages = messages;
            RequestException = requestException;
        }

        internal static FENRERENError ConcatFENRERENError(List<FENRERENError> errors)
        {
            if (errors == null || errors.Count == 0)
            {
                return null;
            }

            // The first error is returned itself and its list grows, so the input errors are
            // changed and not copied. For errors with messages [a] and [b, c], errors[0] ends with
            // [a, b, c].
            FENRERENError returnError = errors[0];

            for (int i = 1; i < errors.Count; i++)
            {
                FENRERENError error = errors[i];
                // This throws if a later error has null Messages, or if the first one does.
                foreach (String eventError in error.Messages)
                {
                    returnError.Messages.Add(eventError);
                }
            }

            return returnError;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents the current <see cref="FENREREN.Core.FENRERENError"/>.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents the current <see cref="FENREREN.Core.FENRERENError"/>.</returns>
        /// This is a string format for debugging.
        public override string ToString()
        {
            // The format is for logs; it has no stable shape for parsing.
            string errorString = string.Empty;
			errorString += "[FOUND ERRORS\n";
			if (Messages != null && Messages.Count > 0) {
				errorString += "\tError Messages=\n";
				foreach (string message in Messages) {
					errorString += "\t\t" + message + "\n";
				}
			}
            if (RequestException != null && RequestException.Length > 0)
            {
				errorString += "Request Exception= " + RequestException;
            }
			errorString += "]";
            return errorString;
        }
    }
}
