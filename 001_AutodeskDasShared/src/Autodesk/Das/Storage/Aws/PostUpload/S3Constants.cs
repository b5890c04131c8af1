namespace Autodesk.Das.Storage.Aws.PostUpload
{
    /// <summary>
    /// Field names of a browser POST upload form for S3. They must match the service's expected
    /// names exactly, or the form is rejected or the field is ignored.
    /// </summary>
    public static class S3Constants
    {
        /// Object key in upload form data.
        public const string PostFormDataObjectKey = "key";
        /// Authorization policy in upload form data.
        public const string PostFormDataPolicy = "policy";
        /// Content type of the object to be uploaded.
        public const string PostFormDataContentType = "content-type";
        /// Redirection to be sent after successful upload.
        public const string PostFormDataRedirect = "success_action_redirect";
        /// Status code to be returned to client after successful upload.
        public const string PostFormDataStatus = "success_action_status";
        /// Upload form signature.
        public const string PostFormDataXAmzSignature = "x-amz-signature";
        /// Upload form signing algorithm.
        public const string PostFormDataXAmzAlgorithm = "x-amz-algorithm";
        /// Upload form credential.
        public const string PostFormDataXAmzCredential = "x-amz-credential";
        /// Upload form signature date.
        public const string PostFormDataXAmzDate = "x-amz-date";
        /// AWS session token.
        public const string PostFormDataXAmzSecurityToken = "x-amz-security-token";
        /// Server side encryption.
        public const string PostFormDataXAmzServerSideEncryption = "x-amz-server-side-encryption";

        /// Custom metadata prefix for uploaded file headers.
        public const string PostFormDataXAmzMetaPrefix = "x-amz-meta-";
        /// Prefix of AWS form fields.
        public const string PostFormDataXAmzPrefix = "x-amz-";
    }
}
