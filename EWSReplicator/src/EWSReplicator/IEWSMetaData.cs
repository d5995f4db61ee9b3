/*
 * Exposes folder and attribute lookups to COM clients, each returning XML through an out string
 * with an int result, plus setting a selected folder and reading the host URL.
 */
using System.Runtime.InteropServices;

namespace EWSReplicator;

[ComVisible(true)]
public interface IEWSMetaData
{
    int GetAttributes(out string sXml);

    int GetContactFolder(bool bAlternateMailboxes, out string sXmlContent);

    int GetPublicFolder(out string sXmlContent);

    int GetSharedFolder(out string sXmlContent);

    void SetSelectedFolder(string sFolderID);

    string GetHostUrl();

    int GetFolderByID(string sFolderID, out string sXmlContent);
}
