/*
 * Stand-in for the absent native TZF_API_x64 library that part 011 imports (Cdecl entry points
 * TZF_*). It does not read the vendor's .tzf format: it reads the stand-in's own plain text layout,
 *
 *   TZF-STANDIN
 *   rows <points per scan line>
 *   columns <scan lines>
 *   instrument <name>          (optional, rest of the line)
 *   serial <text>              (optional)
 *   firmware <text>            (optional)
 *   points
 *   <x> <y> <z> <intensity>    (columns * rows lines, line by line; mm and 0..1)
 *
 * and answers the calls of 011 from it, with the return codes 011 expects (0 OK, negative errors).
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define TZF_OK 0
#define TZF_GENERAL_ERROR -1
#define TZF_INVALID_FILE -2
#define TZF_CANNOT_OPEN_FILE -3
#define TZF_INDEX_OUT_OF_BOUNDS -6
#define TZF_INVALID_HANDLE -9

typedef struct { float x, y, z; } tzf_xyz;

typedef struct {
    int64_t rows, cols;
    float vertical_start, horizontal_start, vertical_step, horizontal_step;
    int64_t valid_points, has_color;
    double registration[12];
    char start_date[512], end_date[512], instrument[512], serial[512], firmware[512], operator_name[512];
    float start_temperature, end_temperature;
    int64_t tilt, cache_line_width;
} tzf_scan_information;

typedef struct {
    int64_t rows, cols;
    tzf_xyz *xyz;
    float *intensity;
} tzf_file;

typedef struct { tzf_file *file; } tzf_handler;

typedef void (*tzf_xyz_cb)(tzf_xyz *points, int64_t count, int64_t line, void *user);
typedef void (*tzf_intensity_cb)(float *values, int64_t count, int64_t line, void *user);

static void copy_value(char *dst, const char *line, size_t skip)
{
    const char *v = line + skip;
    while (*v == ' ' || *v == '\t') v++;
    snprintf(dst, 512, "%.511s", v);
    dst[strcspn(dst, "\r\n")] = 0;
}

/* Reads the header; leaves the stream at the first point when `points` was found. */
static int64_t read_header(FILE *f, tzf_scan_information *info)
{
    char line[1024];
    memset(info, 0, sizeof(*info));
    if (!fgets(line, sizeof line, f) || strncmp(line, "TZF-STANDIN", 11) != 0)
        return TZF_INVALID_FILE;
    while (fgets(line, sizeof line, f)) {
        if (strncmp(line, "rows", 4) == 0) info->rows = atoll(line + 4);
        else if (strncmp(line, "columns", 7) == 0) info->cols = atoll(line + 7);
        else if (strncmp(line, "instrument", 10) == 0) copy_value(info->instrument, line, 10);
        else if (strncmp(line, "serial", 6) == 0) copy_value(info->serial, line, 6);
        else if (strncmp(line, "firmware", 8) == 0) copy_value(info->firmware, line, 8);
        else if (strncmp(line, "points", 6) == 0) {
            if (info->rows <= 0 || info->cols <= 0) return TZF_INVALID_FILE;
            info->valid_points = info->rows * info->cols;
            info->tilt = 2; /* tilt not available */
            return TZF_OK;
        }
    }
    return TZF_INVALID_FILE;
}

int64_t TZF_GetAPIVersion(void)
{
    return 1;
}

int64_t TZF_GetScanInformation(const char *filename, tzf_scan_information *info)
{
    FILE *f = fopen(filename, "r");
    if (!f) return TZF_CANNOT_OPEN_FILE;
    int64_t ret = read_header(f, info);
    fclose(f);
    return ret;
}

tzf_handler TZF_OpenFile(const char *filename, void *key)
{
    (void)key;
    tzf_handler h = { NULL };
    tzf_scan_information info;
    FILE *f = fopen(filename, "r");
    if (!f) return h;
    if (read_header(f, &info) != TZF_OK) { fclose(f); return h; }
    int64_t n = info.rows * info.cols;
    tzf_file *t = calloc(1, sizeof *t);
    t->rows = info.rows;
    t->cols = info.cols;
    t->xyz = calloc((size_t)n, sizeof *t->xyz);
    t->intensity = calloc((size_t)n, sizeof *t->intensity);
    for (int64_t i = 0; i < n; i++) {
        if (fscanf(f, "%f %f %f %f", &t->xyz[i].x, &t->xyz[i].y, &t->xyz[i].z, &t->intensity[i]) != 4) {
            free(t->xyz); free(t->intensity); free(t);
            fclose(f);
            return h;
        }
    }
    fclose(f);
    h.file = t;
    return h;
}

void TZF_CloseFile(tzf_handler h)
{
    if (!h.file) return;
    free(h.file->xyz);
    free(h.file->intensity);
    free(h.file);
}

int64_t TZF_GetScanRowCount(tzf_handler h)
{
    return h.file ? h.file->rows : TZF_INVALID_HANDLE;
}

int64_t TZF_GetScanColumnCount(tzf_handler h)
{
    return h.file ? h.file->cols : TZF_INVALID_HANDLE;
}

int64_t TZF_GetXYZ(tzf_handler h, int64_t line, tzf_xyz_cb cb, void *user)
{
    if (!h.file) return TZF_INVALID_HANDLE;
    if (line < 0 || line >= h.file->cols) return TZF_INDEX_OUT_OF_BOUNDS;
    cb(h.file->xyz + line * h.file->rows, h.file->rows, line, user);
    return TZF_OK;
}

int64_t TZF_GetIntensity(tzf_handler h, int64_t line, tzf_intensity_cb cb, void *user)
{
    if (!h.file) return TZF_INVALID_HANDLE;
    if (line < 0 || line >= h.file->cols) return TZF_INDEX_OUT_OF_BOUNDS;
    cb(h.file->intensity + line * h.file->rows, h.file->rows, line, user);
    return TZF_OK;
}
