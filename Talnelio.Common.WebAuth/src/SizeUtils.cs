/*
 * Turns a byte count into text with two decimals and a unit, used by the downloader form's
 * progress label.
 */
namespace Talnelio.Common.WebAuth
{
    public static class SizeUtils
    {
        /// <summary>
        /// Divides by 1024 while the value exceeds 1000, up to PB. For example, 1500000 gives
        /// 1464.84, then 1.43MB. Since the threshold is below the divisor, 1010 gives 0.99KB.
        /// </summary>
        internal static string GetReadableSize(this long size)
        {
            double readable = size;

            string suffix = "B";

            if (readable > 1000)
            {
                readable = readable / 1024;
                suffix = "KB";
            }

            if (readable > 1000)
            {
                readable = readable / 1024;
                suffix = "MB";
            }

            if (readable > 1000)
            {
                readable = readable / 1024;
                suffix = "GB";
            }

            if (readable > 1000)
            {
                readable = readable / 1024;
                suffix = "TB";
            }

            if (readable > 1000)
            {
                readable = readable / 1024;
                suffix = "PB";
            }

            return $@"{readable:F2}{suffix}";
        }
    }
}
