/*
 * Tracks connector state; zero, the default value, means Unknown.
 */
namespace EGooglePeopleReplicator
{
    internal enum EGoogleConnectorState
    {
        Unknown = 0,
        Available = 1,
        UserDeclined = 2,
    }
}
