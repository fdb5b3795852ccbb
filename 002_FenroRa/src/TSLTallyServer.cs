using System;
using System.Windows.Threading;

namespace FenroRa
{
    // issue 9 fills this: a skeleton holding only what the device core calls.
    public partial class TSLTallyServer : TornetraDeviceBase
    {
        public TSLTallyServer(Dispatcher eventInvoker)
            : base(eventInvoker)
        {
            throw new NotImplementedException("TSLTallyServer: issue 9");
        }

        public override string Serialize()
        {
            throw new NotImplementedException("TSLTallyServer: issue 9");
        }
    }
}
