/*
 * Server error payload. Code exposes the int code as NetworkError. GetErrorMessage returns
 * message, or when it is empty, the translation of a key built from the code, such as
 * NETWORK_ERROR_5.
 */
using Tallafen.Quest;
using UnityEngine;

namespace Tallafen.Common
{
    public class Error
    {
        public int code;
        public NetworkError Code { get { return (NetworkError)code; } set { code = (int)value; } }

        public bool forceUpdate;
        public string message = string.Empty;
        public string devMessage = string.Empty;

        public string GetErrorMessage()
        {
            if (string.IsNullOrEmpty(message)) { return Util.Translate("NETWORK_ERROR_" + code); }
            return message;
        }
    }
}
