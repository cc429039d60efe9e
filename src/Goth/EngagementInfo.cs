/*
 * Internal struct of two strings and a flag. Its default has both strings null.
 */
namespace Goth
{
    internal struct EngagementInfo
    {
        public string gldVersion;
        public string variantName;
        public bool isTimeOut;
    }
}
