/*
 * Copies every IUserData value from another instance into private fields, so the copy's settable
 * values can change without touching the source. LogPath and LogLevel have no setter and keep what
 * the constructor took.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.Net;
using System.Security;

namespace EWSReplicator
{
    class LocalUserdata : IUserData
    {
        public LocalUserdata(IUserData data)
        {
            _EmailAddress = data.EmailAddress;
            // Only the SecureString reference is copied, so the copy and the source share one
            // password object, and clearing it through either affects both.
            _Password = data.Password;
            // When ConnectToService writes a discovered URL back through this object, only the
            // copy receives it.
            _AutodiscoverUrl = data.AutodiscoverUrl;
            _FolderID = data.FolderID;
            _Subtree = data.Subtree;
            _LogPath = data.LogPath;
            _LogLevel = data.LogLevel;
            _ShowHiddenFolders = data.ShowHiddenFolders;
            _SecProtoType = data.SecProtoType;
        }
        private string _EmailAddress;
        public string EmailAddress
        {
            get
            {
                return _EmailAddress;
            }
            set
            {
                _EmailAddress = value;
            }
        }
        private SecureString _Password;
        public SecureString Password
        {
            get
            {
                return _Password;
            }
            set
            {
                _Password = value;
            }
        }
        private Uri _AutodiscoverUrl;
        public Uri AutodiscoverUrl
        {
            get
            {
                return _AutodiscoverUrl;
            }
            set
            {
                _AutodiscoverUrl = value;
            }
        }
        private string _FolderID;
        public string FolderID
        {
            get
            {
                return _FolderID;
            }
            set
            {
                _FolderID = value;
            }
        }

        private bool _Subtree;
        public bool Subtree
        {
            get
            {
                return _Subtree;
            }
            set
            {
                _Subtree = value;
            }
        }

        private bool _ShowHiddenFolders;
        public bool ShowHiddenFolders
        {
            get
            {
                return _ShowHiddenFolders;
            }
            set
            {
                _ShowHiddenFolders = value;
            }
        }

        /// <summary>
        /// Read-only here; the constructor is the only place this value is set.
        /// </summary>
        private string _LogPath;
        public string LogPath
        {
            get
            {
                return _LogPath;
            }

        }
        private int _LogLevel;
        public int LogLevel
        {
            get
            {
                return _LogLevel;
            }
        }

        private SecurityProtocolType _SecProtoType;
        public SecurityProtocolType SecProtoType
        {
            get { return _SecProtoType; }
            set { _SecProtoType = value; }
        }
    }
}
