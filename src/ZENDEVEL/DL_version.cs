using GALTAVEX.jb70.util;

namespace GALTAVEX.ZENDEVEL
{
    class DL_version
    {
        public DL_version() {
       
        }
    }
}
