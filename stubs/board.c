/* Stand-in for the board's native libraries (readConfig.dll, mxsp.dll, mx5Gpower.dll), which talk
 * to the device. The board is the folder named by BOARD_DIR: "model", "serial" and "uart_count" are
 * read from files there, "uart<N>" receives the mode that SetUartMode sets, and "power<N>" holds the
 * power status of port N. Built by the Makefile into libreadConfig.so, libmxsp.so and libmx5Gpower.so. */
#include <stdio.h>
#include <stdlib.h>

static FILE *board_file(const char *name, int n, const char *how)
{
    char path[4096];
    const char *dir = getenv("BOARD_DIR");
    if (n < 0)
        snprintf(path, sizeof path, "%s/%s", dir ? dir : ".", name);
    else
        snprintf(path, sizeof path, "%s/%s%d", dir ? dir : ".", name, n);
    return fopen(path, how);
}

/* The callers' StringBuilders have the default capacity of 16, so at most 15 characters are written. */
static void read_text(const char *name, char *out)
{
    FILE *f = board_file(name, -1, "r");
    out[0] = '\0';
    if (f) {
        if (fscanf(f, "%15[^\r\n]", out) != 1)
            out[0] = '\0';
        fclose(f);
    }
}

static int read_number(const char *name, int n)
{
    int value = 0;
    FILE *f = board_file(name, n, "r");
    if (f) {
        if (fscanf(f, "%d", &value) != 1)
            value = 0;
        fclose(f);
    }
    return value;
}

static int write_number(const char *name, int n, int value)
{
    FILE *f = board_file(name, n, "w");
    if (!f)
        return -1;
    fprintf(f, "%d\n", value);
    return fclose(f) == 0 ? 0 : -1;
}

void GetModelInfo(char *modelName, char *serialNumber)
{
    read_text("model", modelName);
    read_text("serial", serialNumber);
}

int GetUartCount(void)
{
    return read_number("uart_count", -1);
}

int SetUartMode(int port, int mode)
{
    printf("SetUartMode(%d, %d)\n", port, mode);
    fflush(stdout);
    return write_number("uart", port, mode);
}

int GetPowerStatus(int port)
{
    return read_number("power", port);
}

int SetPowerStatus(int port, int status)
{
    return write_number("power", port, status);
}
