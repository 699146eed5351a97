/*
 * Stand-in for the native SDE engine library SDE_API_x64: only the scan stream and scan point
 * entry points that Brimeto.Sde (ScanStream2) imports. Scan points live here; the streams, scans
 * and databases live in the managed stand-in (Brimeto.Sde.Engine), which registers its callbacks
 * through sdestandin_SetStreamCallbacks. Every call returns 0 on success.
 * Native engines that link this library (the eCognition engine stand-in) read clouds through
 * sdestandin_ReadCloudPoints and make clouds through sdestandin_MakeCloud, which the managed
 * stand-in answers through sdestandin_SetCloudCallbacks. The library is built with its file name
 * as soname, so that they find it loaded by name.
 */
#include <stdlib.h>
#include <string.h>

#define SDE_OK 0
#define SDE_FAILED 1
#define SDE_INVALID_HANDLE 2

typedef struct { unsigned char b[16]; } sde_ptr;
typedef struct { double x, y, z; } sde_xyz;
typedef struct { unsigned char r, g, b; } sde_rgb;

/* one scan point, as handed to the managed side (32 bytes) */
typedef struct {
    double x, y, z;
    float luminance;
    unsigned char r, g, b, has_color;
} sde_point;

typedef long (*open_fn)(const unsigned char *db, unsigned char *stream);
typedef long (*add_fn)(const unsigned char *stream, const sde_point *points, long count);
typedef long (*close_fn)(const unsigned char *stream, unsigned char *scan);

typedef long (*read_cloud_fn)(const unsigned char *cloud, double *xyz, long capacity);
typedef long (*make_cloud_fn)(const unsigned char *clouds, int count, const unsigned char *keep, unsigned char *result);

static open_fn g_open;
static add_fn g_add;
static close_fn g_close;
static read_cloud_fn g_read_cloud;
static make_cloud_fn g_make_cloud;

void sdestandin_SetStreamCallbacks(open_fn open, add_fn add, close_fn close)
{
    g_open = open;
    g_add = add;
    g_close = close;
}

void sdestandin_SetCloudCallbacks(read_cloud_fn read_cloud, make_cloud_fn make_cloud)
{
    g_read_cloud = read_cloud;
    g_make_cloud = make_cloud;
}

/* copies up to capacity points (x, y, z) of the cloud into xyz (none when xyz is null) and returns
   the number of points of the cloud (at most capacity when xyz is given), -1 for a bad handle */
long sdestandin_ReadCloudPoints(const unsigned char *cloud, double *xyz, long capacity)
{
    if (g_read_cloud == NULL || cloud == NULL) return -1;
    return g_read_cloud(cloud, xyz, capacity);
}

/* a new cloud of the points of the count clouds (16-byte handles one after another) whose keep
   byte, counted over all of them in order, is nonzero; its handle goes to result */
long sdestandin_MakeCloud(const unsigned char *clouds, int count, const unsigned char *keep, unsigned char *result)
{
    if (g_make_cloud == NULL || clouds == NULL || keep == NULL || result == NULL) return SDE_FAILED;
    return g_make_cloud(clouds, count, keep, result);
}

static sde_point *point_of(sde_ptr handle)
{
    sde_point *p;
    memcpy(&p, handle.b, sizeof p);
    return p;
}

long sde_scanstream_Open(sde_ptr database, sde_ptr *stream)
{
    if (g_open == NULL || stream == NULL) return SDE_FAILED;
    memset(stream->b, 0, sizeof stream->b);
    return g_open(database.b, stream->b);
}

long sde_scanstream_AddPoints(sde_ptr stream, const sde_ptr *points, long count)
{
    if (g_add == NULL || (points == NULL && count > 0)) return SDE_FAILED;
    if (count <= 0) return SDE_OK;
    sde_point *buffer = malloc(sizeof(sde_point) * (size_t)count);
    if (buffer == NULL) return SDE_FAILED;
    for (long i = 0; i < count; ++i) {
        sde_point *p = point_of(points[i]);
        if (p == NULL) { free(buffer); return SDE_INVALID_HANDLE; }
        buffer[i] = *p;
    }
    long result = g_add(stream.b, buffer, count);
    free(buffer);
    return result;
}

long sde_scanstream_Close(sde_ptr stream, sde_ptr *scan)
{
    if (g_close == NULL || scan == NULL) return SDE_FAILED;
    return g_close(stream.b, scan->b);
}

long sde_scanpoint_Create(sde_ptr *scanpoint)
{
    if (scanpoint == NULL) return SDE_FAILED;
    sde_point *p = calloc(1, sizeof(sde_point));
    if (p == NULL) return SDE_FAILED;
    memset(scanpoint->b, 0, sizeof scanpoint->b);
    memcpy(scanpoint->b, &p, sizeof p);
    return SDE_OK;
}

long sde_scanpoint_Delete(sde_ptr *scanpoint)
{
    if (scanpoint == NULL) return SDE_FAILED;
    free(point_of(*scanpoint));
    memset(scanpoint->b, 0, sizeof scanpoint->b);
    return SDE_OK;
}

long sde_scanpoint_SetXYZ(sde_ptr scanpoint, sde_xyz coordinates)
{
    sde_point *p = point_of(scanpoint);
    if (p == NULL) return SDE_INVALID_HANDLE;
    p->x = coordinates.x;
    p->y = coordinates.y;
    p->z = coordinates.z;
    return SDE_OK;
}

long sde_scanpoint_SetLuminance(sde_ptr scanpoint, float luminance)
{
    sde_point *p = point_of(scanpoint);
    if (p == NULL) return SDE_INVALID_HANDLE;
    p->luminance = luminance;
    return SDE_OK;
}

long sde_scanpoint_SetColor(sde_ptr scanpoint, sde_rgb color)
{
    sde_point *p = point_of(scanpoint);
    if (p == NULL) return SDE_INVALID_HANDLE;
    p->r = color.r;
    p->g = color.g;
    p->b = color.b;
    p->has_color = 1;
    return SDE_OK;
}
