/* Stand-in for the device's gpsapi (the GPS receiver): it replays a track from the file that the
 * environment variable GPS_TRACK names, one reading a line:
 *     latitude longitude speed-in-knots heading satellites altitude
 * Each GPSGetPosition takes the next line; at the end of the track the last line repeats. With no
 * GPS_TRACK, or on a line with 0 satellites, only a satellite count of 0 is reported: no fix. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define GPS_VALID_LATITUDE 0x00000002
#define GPS_VALID_LONGITUDE 0x00000004
#define GPS_VALID_SPEED 0x00000008
#define GPS_VALID_HEADING 0x00000010
#define GPS_VALID_ALTITUDE_WRT_SEA_LEVEL 0x00000040
#define GPS_VALID_SATELLITE_COUNT 0x00000800

/* Laid out as GPS.cs's GPS_DATA. */
typedef struct
{
	int32_t dwVersion, dwSize, dwValidFields, dwFlags;
	int16_t stUTCTime[8];
	double dblLatitude, dblLongitude;
	float flSpeed, flHeading;
	double dblMagneticVariation;
	float flAltitudeWRTSeaLevel, flAltitudeWRTEllipsoid;
	int32_t fixQuality, fixType, selectionType;
	float flPositionDilutionOfPrecision, flHorizontalDilutionOfPrecision, flVerticalDilutionOfPrecision;
	int32_t dwSatelliteCount, rgdwSatellitesUsedPRNs[12], dwSatellitesInView;
	int32_t rgdwSatellitesInViewPRNs[12], rgdwSatellitesInViewElevation[12];
	int32_t rgdwSatellitesInViewAzimuth[12], rgdwSatellitesInViewSignalToNoiseRatio[12];
} GPS_POSITION;

static FILE *track;
static char line[256];

void *GPSOpenDevice(void *newLocationData, void *deviceStateChange, const char *deviceName, int flags)
{
	const char *path = getenv("GPS_TRACK");
	if (track) fclose(track);
	track = path ? fopen(path, "r") : NULL;
	line[0] = 0;
	return (void *)1;
}

int GPSCloseDevice(void *device)
{
	if (track) fclose(track);
	track = NULL;
	return 0;
}

int GPSGetPosition(void *device, GPS_POSITION *position, int maximumAge, int flags)
{
	double latitude, longitude, speed, heading, altitude;
	int satellites;
	char next[256];
	if (track && fgets(next, sizeof next, track)) strcpy(line, next);
	position->dwValidFields = GPS_VALID_SATELLITE_COUNT;
	position->dwSatelliteCount = 0;
	if (sscanf(line, "%lf %lf %lf %lf %d %lf", &latitude, &longitude, &speed, &heading, &satellites, &altitude) != 6
		|| satellites == 0)
		return 0;
	position->dwValidFields |= GPS_VALID_LATITUDE | GPS_VALID_LONGITUDE | GPS_VALID_SPEED | GPS_VALID_HEADING
		| GPS_VALID_ALTITUDE_WRT_SEA_LEVEL;
	position->dblLatitude = latitude;
	position->dblLongitude = longitude;
	position->flSpeed = (float)speed;
	position->flHeading = (float)heading;
	position->dwSatelliteCount = satellites;
	position->flAltitudeWRTSeaLevel = (float)altitude;
	return 0;
}
