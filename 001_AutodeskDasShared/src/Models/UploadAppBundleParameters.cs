using Newtonsoft.Json;
using System.ComponentModel;
using System.Net.Http;
using System.Collections.Generic;

namespace Autodesk.Das.Shared.Models
{
    /// <summary>
    /// The response that tells a client where and how to POST an app bundle to storage.
    /// </summary>
    [JsonObject]
    [ReadOnly(true)]
    public class UploadAppBundleParameters
    {
        public UploadAppBundleParameters()
        {
            // Never null after construction, so formData is always written.
            this.FormData = new UploadAppBundleParameteresFormData();
        }

        /// <summary> The url to <see cref="POST"/> the file to. </summary>
        [JsonProperty(PropertyName = "endpointURL", Required = Required.Always)]
        public string EndpointURL { get; set; }

        /// <summary> The signed-url parameters to include in the <see cref="POST "/> form's data.</summary>
        [JsonProperty(PropertyName = "formData", Required = Required.Always)]
        public UploadAppBundleParameteresFormData FormData { get; set; }
    }

    /// <summary>
    /// Signed-url parameters to include in the <see cref="POST "/> form's data.
    /// This is actually a class rather than a struct only to not fuzz the swagger definition,
    /// and/or the client autogeneration. There is no reason that this class will ever be used
    /// aside from serialization.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn, ItemNullValueHandling = NullValueHandling.Ignore)]
    public class UploadAppBundleParameteresFormData
    {
        // The storage of the parameters in the backing dictionary is done due to the use of JsonExtensionData
        // attribute for providing unrecognized parameters with in the parameters.
        private Dictionary<string, string> parameters;

        public UploadAppBundleParameteresFormData()
        {
            this.parameters = new Dictionary<string, string>();
            // Receives any JSON field not mapped to a property on read, and writes them back out,
            // so new storage fields pass through unchanged.
            this.AdditionalParameters = new Dictionary<string, object>();
        }

        #region Serialized Properties
        /// <summary> the object key to be used for the uploaded file.</summary>
        [JsonProperty(PropertyName = "key", Required = Required.Always)]
        public string Key
        {
            get
            {
                return this.GetParameter("key");
            }
            set
            {
                this.SetParameter("key", value);
            }
        }

        /// <summary> the content type of the file to be uploaded. </summary>
        [JsonProperty(PropertyName = "content-type", Required = Required.Default)]
        public string ContentType
        {
            get
            {
                return this.GetParameter("content-type");
            }
            set
            {
                this.SetParameter("content-type", value);
            }
        }

        /// <summary> base64 encoded string of the pre-signed post policy. </summary>
        [JsonProperty(PropertyName = "policy", Required = Required.Always)]
        public string Policy
        {
            get
            {
                return this.GetParameter("policy");
            }
            set
            {
                this.SetParameter("policy", value);
            }
        }

        /// <summary> The http status code to return to your application on successful upload.</summary>
        [JsonProperty(PropertyName = "success_action_status", Required = Required.Default)]
        public string SuccessActionStatus
        {
            get
            {
                return this.GetParameter("success_action_status");
            }
            set
            {
                this.SetParameter("success_action_status", value);
            }
        }

        /// <summary> the redirect uri to use on successful upload. ($YOUR_UPLOAD_REDIRECT_URI)</summary>
        [JsonProperty(PropertyName = "success_action_redirect", Required = Required.Default)]
        public string SuccessActionRedirect
        {
            get
            {
                return this.GetParameter("success_action_redirect");
            }
            set
            {
                this.SetParameter("success_action_redirect", value);
            }
        }

        /// <summary> the signed signature of the request. </summary>
        [JsonProperty(PropertyName = "x-amz-signature", Required = Required.Always)]
        public string XAmzSignature
        {
            get
            {
                return this.GetParameter("x-amz-signature");
            }
            set
            {
                this.SetParameter("x-amz-signature", value);
            }
        }

        /// <summary> your AWS Access Key ID and Scope.</summary>
        [JsonProperty(PropertyName = "x-amz-credential", Required = Required.Always)]
        public string XAmzCredential
        {
            get
            {
                return this.GetParameter("x-amz-credential");
            }
            set
            {
                this.SetParameter("x-amz-credential", value);
            }
        }

        /// <summary> the signing algorithm that you used to calculate the signature.</summary>
        [JsonProperty(PropertyName = "x-amz-algorithm", Required = Required.Always)]
        public string XAmzAlgorithm
        {
            get
            {
                return this.GetParameter("x-amz-algorithm");
            }
            set
            {
                this.SetParameter("x-amz-algorithm", value);
            }
        }

        /// <summary> the date value specified in the request.</summary>
        [JsonProperty(PropertyName = "x-amz-date", Required = Required.Always)]
        public string XAmzDate
        {
            get
            {
                return this.GetParameter("x-amz-date");
            }
            set
            {
                this.SetParameter("x-amz-date", value);
            }
        }

        /// <summary> specify the algorithm to use when encrypting the object on the server.</summary>
        [JsonProperty(PropertyName = "x-amz-server-side-encryption", Required = Required.Default)]
        public string XAmzServerSideEncryption
        {
            get
            {
                return this.GetParameter("x-amz-server-side-encryption");
            }
            set
            {
                this.SetParameter("x-amz-server-side-encryption", value);
            }
        }

        /// <summary> the token to use when using the service </summary>
        [JsonProperty(PropertyName = "x-amz-security-token", Required = Required.Default)]
        public string XAmzSecurityToken
        {
            get
            {
                return this.GetParameter("x-amz-security-token");
            }
            set
            {
                this.SetParameter("x-amz-security-token", value);
            }
        }

        /// <summary>
        /// Values are cast to string when the form is built, so entries here are expected to hold
        /// strings.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, object> AdditionalParameters { get; set; }
        #endregion

        #region Public methods

        /// <summary> Create a multipart form to be used in a <see cref="POST"/> request.</summary>
        public MultipartFormDataContent ToMultipartFormDataContent()
        {
            // Known fields are added first, then extra ones. Null values are skipped in both
            // groups, so an unset optional field such as success_action_redirect is not sent. The
            // storage POST expects the file part after all fields, so callers append it to this
            // content last.
            var formData = new MultipartFormDataContent();

            foreach (var keyValuePair in this.parameters)
            {
                if (keyValuePair.Value != null)
                {
                    formData.Add(new StringContent(keyValuePair.Value), keyValuePair.Key);
                }
            }

            foreach (var keyValuePair in this.AdditionalParameters)
            {
                if (keyValuePair.Value != null)
                {
                    formData.Add(new StringContent((string)keyValuePair.Value), keyValuePair.Key);
                }
            }

            return formData;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Setting null stores a null entry. It reads back as null and is skipped when the form is
        /// built.
        /// </summary>
        private void SetParameter (string key , string value)
        {
            this.parameters[key] = value;
        }

        private string GetParameter(string key)
        {
            string retVal;
            // Missing and null both read as null, which ItemNullValueHandling then leaves out of
            // the JSON.
            return this.parameters.TryGetValue(key, out retVal) ? retVal : null;
        }
        #endregion
    }
}
