/*
 * Static helpers that release a COM object and then force a garbage collection, overlay a
 * character mask on a string, and check whether an ADO recordset has a field with a given name.
 */
using ADODB;
using System;
using System.Runtime.InteropServices;

namespace EraRestService.Helpers {
    public static class GeneralHelper {

        /// <summary>
        /// Releases one reference on the COM wrapper and swallows every exception. GC.Collect runs
        /// in the finally block, so each call forces a full collection, even when obj is null.
        /// </summary>
        public static void ReleaseObject(object obj) {

            try {
                if (obj != null) {
                    Marshal.ReleaseComObject(obj);
                }

                obj = null;
            } catch {
                obj = null;
            } finally {
                try {
                    GC.Collect();
                } catch {

                }

            }

        }

        /// <summary>
        /// Each mask character "0" keeps the value's character at that position; any other mask
        /// character replaces it. For example, value "1234" with mask "00-0" gives "12-4": the '3'
        /// is replaced, not shifted. Value characters past the end of the mask are copied
        /// unchanged, and an empty mask returns the value as it is.
        /// </summary>
        public static string MaskText(string ValueToMask, string DisplayMask) {
            string sReturnValue = string.Empty;
            string sChar = string.Empty;
            string sValue = string.Empty;

            if (DisplayMask.Length > 0) {
                for (int i = 0; i < ValueToMask.Length; i++) {
                    if (i >= DisplayMask.Length) {
                        sChar = "0";
                    } else {
                        sChar = DisplayMask.Substring(i, 1);
                    }

                    sReturnValue = sReturnValue + (sChar == "0" ? ValueToMask.Substring(i, 1) : sChar);
                }
            } else {
                sReturnValue = ValueToMask;
            }

            return sReturnValue;
        }

        /// <summary>
        /// Linear scan that compares names case-sensitively with == and stops at the first match.
        /// </summary>
        public static bool ADODBFieldExists(Recordset recordset, string fieldName) {
            bool foundField = false;

            foreach (Field fld in recordset.Fields) {
                if (fld.Name == fieldName) {
                    foundField = true;
                    break;
                }
            }
            return foundField;
        }

    }
}
