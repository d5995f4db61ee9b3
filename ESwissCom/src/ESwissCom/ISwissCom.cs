/*
 * Defines a search service contract addressed by dispatch IDs: Init takes credentials and an
 * etvSearchType, SearchContact and SearchNumber take an IDatabaseFindOptions holding the search
 * fields and return untyped objects, and error text is read through GetLastError or
 * GetLastErrorDetailed.
 */
using System;
using System.Runtime.InteropServices;

namespace ESwissCom
{
    public enum etvSearchType
    {
        /// <summary>
        /// Automatic is -1 so that Default stays 0, the value an unset etvSearchType holds.
        /// </summary>
        Automatic = -1,
        Default = 0,
        Like = 1,
        Phonetic = 2,
    }

    [Guid("1116EBF7-7F1E-49AC-890A-18C2231D6E5B")]
    public interface IDatabaseFindOptions
    {
        [DispId(1)]
        string FirstName { get; set; }

        [DispId(2)]
        string LastName { get; set; }

        [DispId(3)]
        string StreetAddress { get; set; }

        [DispId(4)]
        string AreaCode { get; set; }

        [DispId(5)]
        string Location { get; set; }

        [DispId(6)]
        string PhoneNo { get; set; }

        [DispId(7)]
        string EMail { get; set; }

        [DispId(8)]
        int CountryCode { get; set; }

        [DispId(9)]
        string Url { get; set; }
    }

    public interface ISwissCom
    {
        [DispId(1)]
        bool Init(string sUser, string sPass, etvSearchType etvTypw);

        [DispId(2)]
        void Exit();

        [DispId(3)]
        object SearchContact(IDatabaseFindOptions findOptions);

        [DispId(4)]
        object SearchNumber(IDatabaseFindOptions findOptions);

        [DispId(5)]
        string GetLastError();

        [DispId(7)]
        int GetLastErrorDetailed(out string sError, out string sErrorTranslated);
    }

    /// <summary>
    /// Static fields, so a single Message and Description pair is shared by all callers in the
    /// process, and each write replaces the previous values.
    /// </summary>
    internal static class LastError
    {
        public static string Message;
        public static string Description;
    }
}
