namespace Shared
{
    // direction: 0=rx 1=tx (GainChannelParams)
    public enum IR_DIR
    {
        RX = 0
    }
}
