/*
 * Holds settings kept hidden from COM: the account address, its password, the autodiscover URL,
 * the folder ID with a subtree flag, log path and level, hidden-folder visibility and security
 * protocol.
 */
using System;
using System.Runtime.InteropServices;

namespace EWSReplicator;

[ComVisible(false)]
public interface IUserData
{
    string EmailAddress { get; }

    System.Security.SecureString Password { get; }

    Uri AutodiscoverUrl { get; set; }

    string FolderID { get; set; }

    bool Subtree { get; set; }

    string LogPath { get; }

    int LogLevel { get; }

    bool ShowHiddenFolders { get; set; }

    System.Net.SecurityProtocolType SecProtoType { get; set; }
}
