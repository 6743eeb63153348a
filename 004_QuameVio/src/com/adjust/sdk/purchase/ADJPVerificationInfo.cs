/*
 * Holds the result of a purchase verification: a status code, a message and an optional
 * verification state. It is built either empty or from a JSON string, read with JSON.Parse and the
 * key lookups in ADJPUtils.
 */
namespace com.adjust.sdk.purchase {
    public class ADJPVerificationInfo {
		public int StatusCode       { get; set; }
        public string Message             { get; set; }
        /// <summary>
        /// Nullable, so it stays null when built with the empty constructor or when parsing yields
        /// null.
        /// </summary>
        public ADJPVerificationState? VerificationState { get; set; }

        public ADJPVerificationInfo() {

        }

        public ADJPVerificationInfo(string jsonString) {
            var jsonNode = JSON.Parse(jsonString);
            if (jsonNode == null) {
                // A null parse result leaves the properties at their defaults: StatusCode 0,
                // Message and VerificationState null.
                return;
            }

            var message = ADJPUtils.GetJsonString(jsonNode, ADJPUtils.KeyMessage);
            var statusCodeString = ADJPUtils.GetJsonString(jsonNode, ADJPUtils.KeyStatusCode);
            var verificationStateString = ADJPUtils.GetJsonString(jsonNode, ADJPUtils.KeyVerificationState);

			// int.Parse throws if the status text is not an integer; "200" gives 200.
			this.StatusCode = int.Parse(statusCodeString);
            this.Message = message;
            this.VerificationState = ADJPUtils.StringToVerificationState(verificationStateString);
        }
    }
}
