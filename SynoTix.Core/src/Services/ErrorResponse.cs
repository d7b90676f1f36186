/*
 * Holds an error payload's numeric reason code, message and detail strings, and exposes the code
 * as an ErrorReasonCode.
 */
using System.Collections.Generic;

namespace SynoTix.Core.Services
{
    public class ErrorResponse
    {
        public int reason_code { get; set; }
        public string reason { get; set; }
        public IEnumerable<string> detailed_errors { get; set; }

        public ErrorReasonCode reasonEnum
        {
            get
            {
                // The cast does not check that the number is a defined enum member.
                return (ErrorReasonCode)reason_code;
            }
        }
    }
}
