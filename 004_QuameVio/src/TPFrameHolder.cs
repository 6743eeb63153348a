/// <summary>
/// Takes frames one at a time through addFrame, each a TPFameInfo.
/// </summary>
public interface TPFrameHolder
{
    void addFrame(TPFameInfo frame);
}
