/*
 * Contract for storing sounder pings and fetching them by integer index.
 */
namespace Torrimex.Navsuite.Applications.Sounder
{
    public interface ISounderHistory
    {
        void InsertPing(SounderPing prSounderPing);

        SounderPing FetchPing(int prIndex);
    }
}
