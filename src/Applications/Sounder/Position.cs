/*
 * Plain holder for a latitude and longitude as two public integer fields, set directly or through
 * the constructor.
 */
namespace Torrimex.Navsuite.Applications.Sounder
{
    public class Position
    {
        public int Latitude;
        public int Longitude;

        public Position()
        { }

        public Position(int prLatitude, int prLongitude)
        {
            this.Latitude = prLatitude;
            this.Longitude = prLongitude;
        }
    }
}
