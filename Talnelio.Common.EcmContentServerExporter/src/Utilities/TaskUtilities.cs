/*
 * Extension methods map integer task codes to display labels, and any code without a case gives
 * "None".
 */
namespace Talnelio.Common.EcmContentServerExporter.Utilities {
    internal static class TaskUtilities {
        /// <summary>
        /// 0, 50 and 100 map to Low, Medium and High, and values in between such as 75 give "None".
        /// </summary>
        public static string GetPriority(this int priority) {
            switch (priority) {
                case 50:
                    return "Medium";
                case 0:
                    return "Low";
                case 100:
                    return "High";
                default:
                    return "None";
            }
        }
        
        /// <summary>
        /// Active states use 0 to 3, while Completed and Cancelled use -1 and -2.
        /// </summary>
        public static string GetStatus(this int status) {
            switch (status) {
                case 0:
                    return "Pending";
                case 1:
                    return "In Process";
                case 2:
                    return "Issue";
                case 3:
                    return "On Hold";
                case -1:
                    return "Completed";
                case -2:
                    return "Cancelled";
                default:
                    return "None";
            }
        }
    }
}
