/*
 * Declares an empty class whose private constructor blocks outside creation.
 */
namespace MeltaRen
{
    class WelroRiaMapping
    {
        private WelroRiaMapping() { }
    }
}
