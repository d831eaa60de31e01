
/*
 * Declares an empty class with a no-op constructor and no state.
 */
namespace GALTAVEX.ZENDEVEL
{
    class DL_version
    {
        public DL_version() {
       
        }
    }
}
