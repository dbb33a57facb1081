namespace Shared {
    /// <summary>
    /// Info about TCPDummy
    /// </summary>
    public class MockServerInfo {
        public int revision;    //software version of a desired device
        public int id_man;      //manufactory id of a desired device
        public bool bInfiniteTimeout;
    }
}
