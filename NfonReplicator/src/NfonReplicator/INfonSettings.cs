using System;
using System.Runtime.InteropServices;

namespace NfonReplicator
{
    /// <summary>
    /// COM-accessible interface to manage NFON configuration settings.
    /// </summary>
    /// <remarks>
    /// Provides set/get operations for authentication, connection, extra options,
    /// and JSON serialization of the full settings model.
    /// </remarks>
    [ComVisible(true)]
    [Guid("20D0ED01-EE60-4342-9767-71B99940E6AD")]
    public interface INfonSettings
    {
        /// <summary>
        /// Retrieves NFON authentication credentials.
        /// </summary>
        /// <param name="ApiKey">NFON API key.</param>
        /// <param name="ApiSecret">NFON API secret.</param>
        /// <param name="KNumber">NFON customer number (K-Nummer).</param>
        void GetAuthentication(out string ApiKey, out string ApiSecret, out string KNumber);

        /// <summary>
        /// Updates NFON authentication credentials.
        /// </summary>
        /// <param name="ApiKey">NFON API key.</param>
        /// <param name="ApiSecret">NFON API secret.</param>
        /// <param name="KNumber">NFON customer number (K-Nummer).</param>
        void SetAuthentication(string ApiKey, string ApiSecret, string KNumber);

        /// <summary>
        /// Retrieves NFON connection parameters.
        /// </summary>
        /// <param name="sScheme">Protocol scheme.</param>
        /// <param name="sHost">Host name.</param>
        /// <param name="nPort">TCP port number.</param>
        void GetConnection(out string sScheme, out string sHost, out int nPort);

        /// <summary>
        /// Updates NFON connection parameters.
        /// </summary>
        /// <param name="sScheme">Protocol scheme.</param>
        /// <param name="sHost">Host name.</param>
        /// <param name="nPort">TCP port number.</param>
        void SetConnection(string sScheme, string sHost, int nPort);

        /// <summary>
        /// Retrieves additional NFON-specific options.
        /// </summary>
        /// <param name="bAddRestricted">Whether restricted entries are added.</param>
        /// <param name="nImportType">Import mode.</param>
        /// <param name="nPageSize">Page size.</param>
        void GetExtra(out bool bAddRestricted, out int nImportType, out int nPageSize);

        /// <summary>
        /// Updates additional NFON-specific options.
        /// </summary>
        /// <param name="bAddRestricted">Whether restricted entries are added.</param>
        /// <param name="nImportType">Import mode.</param>
        /// <param name="nPageSize">Page size.</param>
        void SetExtra(bool bAddRestricted, int nImportType, int nPageSize);

        /// <summary>
        /// Returns all configured NFON settings as a JSON string.
        /// </summary>
        /// <param name="sJsonSettings">On return, contains the settings as a JSON document.</param>
        void GetAsJson(out string sJsonSettings);

        /// <summary>
        /// Replaces all settings with the values from the provided JSON string.
        /// </summary>
        /// <param name="sJsonSettings">A JSON document as returned by <see cref="GetAsJson"/>.</param>
        /// <returns>True if the settings were applied; otherwise false.</returns>
        bool SetToJson(string sJsonSettings);
    }
}
