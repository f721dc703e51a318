/*
 * Holds one product's online-update preferences as a data contract, so DataContract serializers
 * write and read each DataMember property. The settings utility stores it as XML in the user's
 * update settings file. The update dialog sets isAutoUpdate, isNextInstall and strFilePath on it
 * before handing it back to the main window to apply.
 */
namespace PPOnlineUpdate
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// No Name is given on the attributes, so XML element names come from the property names;
    /// renaming a property changes the stored format, and older files would no longer fill that
    /// property.
    /// </summary>
    [DataContract]
    public class OnlineUpdateData
    {
        private string m_ProductCode;
        private bool m_isAutoUpdate;
        private DateTime m_NextUpdateTime;
        /// <summary>
        /// The update dialog sets this to true, together with strFilePath set to the downloaded
        /// setup path, when the user postpones an install.
        /// </summary>
        private bool m_isNextInstall;
        private string m_strFilePath;
        private int m_RandMillisecond;

        [DataMember]
        public string ProductCode
        {
            get
            {
                return this.m_ProductCode;
            }
            set
            {
                this.m_ProductCode = value;
            }
        }

        [DataMember]
        public bool isAutoUpdate
        {
            get
            {
                return this.m_isAutoUpdate;
            }
            set
            {
                this.m_isAutoUpdate = value;
            }
        }

        [DataMember]
        public DateTime NextUpdateTime
        {
            get
            {
                return this.m_NextUpdateTime;
            }
            set
            {
                this.m_NextUpdateTime = value;
            }
        }

        [DataMember]
        public bool isNextInstall
        {
            get
            {
                return this.m_isNextInstall;
            }
            set
            {
                this.m_isNextInstall = value;
            }
        }

        [DataMember]
        public string strFilePath
        {
            get
            {
                return this.m_strFilePath;
            }
            set
            {
                this.m_strFilePath = value;
            }
        }

        [DataMember]
        public int RandMillisecond
        {
            get
            {
                return this.m_RandMillisecond;
            }
            set
            {
                this.m_RandMillisecond = value;
            }
        }
    }
}
