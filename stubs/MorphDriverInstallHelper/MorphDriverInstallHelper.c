/* Stand-in for the native driver installer library: it drives no device setup, it only reads
 * the driver's INF and answers as the library does. */
#include <stdio.h>
#include <string.h>

int InstallDriver(const char *infPath, const char *hardwareId)
{
	char line[1024];
	int status = (int)0xE000020B; /* ERROR_NO_SUCH_DEVINST: the INF does not name the device */
	FILE *inf = fopen(infPath, "r");
	if (inf == NULL)
	{
		return 2; /* ERROR_FILE_NOT_FOUND */
	}
	while (fgets(line, sizeof line, inf) != NULL)
	{
		if (strstr(line, hardwareId) != NULL)
		{
			status = 0;
		}
	}
	fclose(inf);
	return status;
}
