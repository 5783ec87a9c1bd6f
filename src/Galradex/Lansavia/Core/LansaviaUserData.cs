/*
 * Describes a user as a serializable record that also acts as a login step result and as an object
 * identified by its string Id. As a request result it always reports error code 0 and a null
 * message, so it never signals failure. Equality and the text form both use the same five fields:
 * id, nickname, language code, grade and user type.
 */
using System;

using Galradex.Login;
using Galradex.Networking.Core;

namespace Galradex.Lansavia.Core {
    public enum UserGrade {
        GuestPlayer,
        Unverified,
        Verified
    }

    [Serializable]
    public class LansaviaUserData : ILoginStepResult, IEquatable<LansaviaUserData>, IIdentifiable<String>  {
        public override String ToString ()
        {
            return String.Format ("({0}, {1}, {2}, {3}, {4})", this.Id, this.Nickname, this.LangCode, this.Grade, this.UserType);
        }

        /// <summary>
        /// Equal only when all five fields match; strings compare by value, so two null nicknames
        /// count as equal, and a null argument gives false.
        /// </summary>
        public Boolean Equals(LansaviaUserData other) {
            if (other == null)
                return false;
            return (this.Id == other.Id &&
                this.Nickname == other.Nickname &&
                this.LangCode == other.LangCode &&
                this.Grade == other.Grade &&
                this.UserType == other.UserType);
        }

        public static readonly String UserType_Staff = "staff";
        public static readonly String UserType_Developer = "developer";

        Int32 IRequestResult.ErrorCode {
            get { return 0; }
        }

        String IRequestResult.ErrorMessage { get { return null; } }

        public String Id { get; set; }
        public String Nickname { get; set; }
        public String LangCode { get; set; }
        public UserGrade Grade { get; set; }
        /// <summary>
        /// Read-only; nothing in this class sets m_userType, so it stays null unless set through
        /// serialization.
        /// </summary>
        public String UserType { get { return this.m_userType; } }

        private String m_userType;
    }
}
