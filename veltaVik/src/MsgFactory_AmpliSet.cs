using CommonDefLibrary;
using Shared;

namespace veltaVik
{
    public partial class MsgFactory
    {
    }
}
