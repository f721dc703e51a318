using System;

namespace TelteBex
{
    public class Version
    {
        public int MainVersion { get; set; }
        public int SubVersion { get; set; }
        public int MainReviewVersion { get; set; }
        public int SubReviewVersion { get; set; }

        public Version(int ver_main, int ver_sub, int review_main, int review_sub)
        {
            MainVersion = ver_main;
            SubVersion = ver_sub;
            MainReviewVersion = review_main;
            SubReviewVersion = review_sub;
        }

        private static int Compare(Version v1, Version v2)
        {
            if (v1.MainVersion != v2.MainVersion) return v1.MainVersion.CompareTo(v2.MainVersion);
            if (v1.SubVersion != v2.SubVersion) return v1.SubVersion.CompareTo(v2.SubVersion);
            if (v1.MainReviewVersion != v2.MainReviewVersion) return v1.MainReviewVersion.CompareTo(v2.MainReviewVersion);
            return v1.SubReviewVersion.CompareTo(v2.SubReviewVersion);
        }

        /// <summary>
        /// Casts to object so the null tests do not recurse into this operator; two nulls are
        /// equal, one null is not.
        /// </summary>
        public static bool operator ==(Version v1, Version v2)
        {
            if ((object)v1 == null)
            {
                return (object)v2 == null;
            }
            else
            {
                if ((object)v2 == null)
                {
                    return false;
                }
                else
                {
                    return v1.MainVersion == v2.MainVersion
                        && v1.SubVersion == v2.SubVersion
                        && v1.MainReviewVersion == v2.MainReviewVersion
                           && v1.SubReviewVersion == v2.SubReviewVersion;
                }
            }
        }

        public static bool operator !=(Version v1, Version v2)
        {
            if ((object)v1 == null)
            {
                return (object)v2 != null;
            }
            else
            {
                if ((object)v2 == null)
                {
                    return true;
                }
                else
                {
                    return v1.MainVersion != v2.MainVersion
                        || v1.SubVersion != v2.SubVersion
                        || v1.MainReviewVersion != v2.MainReviewVersion
                        || v1.SubReviewVersion != v2.SubReviewVersion;
                }
            }
        }

        /// <summary>
        /// False when either side is null. So &gt;= and &lt;= with one null operand are also false,
        /// and with two nulls they are true through ==.
        /// </summary>
        public static bool operator >(Version v1, Version v2)
        {
            return (null != v1) && (null != v2) && Compare(v1, v2) > 0;
        }

        public static bool operator <(Version v1, Version v2)
        {
            return (null != v1) && (null != v2) && Compare(v1, v2) < 0;
        }

        public static bool operator >=(Version v1, Version v2)
        {
            return v1 > v2 || v1 == v2;
        }

        public static bool operator <=(Version v1, Version v2)
        {
            return v1 < v2 || v1 == v2;
        }

        public override string ToString()
        {
            return MainVersion.ToString() + "." + SubVersion.ToString() + "." + MainReviewVersion.ToString() + "." + SubReviewVersion;
        }

        /// <summary>
        /// Needs exactly four dot-separated integer parts and otherwise returns null: "1.0" and
        /// "1.0.0.x" both give null.
        /// </summary>
        public static Version FromString(string versionStr)
        {
            string[] splitted = versionStr.Split(new string[] { "." }, StringSplitOptions.None);
            if (splitted.Length != 4) { return null; }
            int ver_main = 0, ver_sub = 0, review_main = 0, review_sub = 0;
            if (int.TryParse(splitted[0], out ver_main)
                && int.TryParse(splitted[1], out ver_sub)
                && int.TryParse(splitted[2], out review_main)
                && int.TryParse(splitted[3], out review_sub)
               )
            {
                return new Version(ver_main, ver_sub, review_main, review_sub);
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Records with the same product ID, matched case-insensitively, sort most recently accessed
    /// first; different products are ordered by string comparison of their IDs.
    /// </summary>
    public class HeaderInfo : IComparable
    {
        public string ProductID { get; set; }

        public Version version { get; set; }

        public DateTime createdDateTime { get; set; }

        public DateTime lastAccessDateTime { get; set; }

        public int CompareTo(Object obj)
        {
            // Anything that is not a HeaderInfo, including null, returns -1, which places this
            // instance before it.
            HeaderInfo target = obj as HeaderInfo;
            if (target == null)
            {
                return -1;
            }
            if (ProductID.Equals(target.ProductID, StringComparison.OrdinalIgnoreCase))
            {
                if (lastAccessDateTime > target.lastAccessDateTime) return -1;
                else if (lastAccessDateTime < target.lastAccessDateTime) return 1;
                else return 0;
            }
            // Uses the culture-sensitive String.CompareTo. A null ProductID on the target fails
            // the match above and compares lower here, so that record sorts first; a null
            // ProductID on this instance throws at the Equals call.
            return ProductID.CompareTo(target.ProductID);
        }
    }
}
