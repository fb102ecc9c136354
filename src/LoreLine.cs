/*
 * Lore line plus the optional expansion name and Artificer-unlock requirement that
 * Talk.LoreCandidates checks.
 */
namespace NewtsBargain;

internal struct LoreLine
{
    public Line line;
    public string dlc;
    public bool needsArtificerFree;

    public LoreLine(Line line, string dlc = null, bool needsArtificerFree = false)
    {
        this.line = line;
        this.dlc = dlc;
        this.needsArtificerFree = needsArtificerFree;
    }
}
