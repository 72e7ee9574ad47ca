/*
 * Names three validation modes: none, or SHA-256 checks against a disk image or against a
 * validation digest.
 */
namespace SwDownload
{
    public enum FireHoseValidationMode
    {
        No_Validation,
        Always_SHA256_Verify_With_Disk_Image,
        Always_SHA256_Verify_With_Build_Validation_Digest,
    }
}
