/*
 * Stand-in for the native eCognition engine library (Engine.dll): the eCog_* entry points that
 * Brimeto.eCognition.Engine imports. It is no analysis engine. Its start-up always refuses, as the
 * engine does without a licence. Behind it, a project takes SDE point clouds, whose points it reads
 * from the SDE library that the process has loaded (the SDE stand-in, see connect_sde), and an
 * analysis classifies every point by its height above the cloud's lowest point, in the height
 * bands of the loaded rule set (a plain text file, see rulesets/). Rule-set variables, vector
 * layers and model class lists are kept in memory. Every call returns 0 on success, 1 on an error
 * (text in eCog_LastGetErrorText) and 2 on a cancelled analysis.
 */
#include <dlfcn.h>
#include <math.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define OK 0
#define FAILED 1
#define CANCELLED 2
#define MAX_ITEMS 64

typedef struct { double x, y, z; } ecog_point;
typedef struct { ecog_point *points; int count; } point_array;
typedef struct { point_array *holes; int count; } hole_array;
typedef struct { double dbl; const char *str; int type; } attr_val;

/* the SDE library: points of a cloud, and a new cloud of the chosen points */
typedef long (*read_points_fn)(const unsigned char *cloud, double *xyz, long capacity);
typedef long (*make_cloud_fn)(const unsigned char *clouds, int count, const unsigned char *keep, unsigned char *result);

static read_points_fn g_read_points;
static make_cloud_fn g_make_cloud;
static char g_error[1024];
static volatile int g_cancel;

static int fail(const char *format, ...)
{
    va_list args;
    va_start(args, format);
    vsnprintf(g_error, sizeof g_error, format, args);
    va_end(args);
    return FAILED;
}

static const char *map_of(const char *map) { return map ? map : "main"; }

/* The engine links the SDE library as the real one does: the SDE stand-in, which the process has
   loaded before it has any cloud, found by its soname; nonzero once both calls are found. */
static int connect_sde(void)
{
    if (g_read_points && g_make_cloud) return 1;
    void *sde = dlopen("libSDE_API_x64.dll.so", RTLD_NOW | RTLD_NOLOAD);
    if (!sde) return 0;
    g_read_points = (read_points_fn)dlsym(sde, "sdestandin_ReadCloudPoints");
    g_make_cloud = (make_cloud_fn)dlsym(sde, "sdestandin_MakeCloud");
    return g_read_points && g_make_cloud;
}

const char *eCog_LastGetErrorText(void) { return g_error; }

const char *eCog_Version(void) { return "stand-in 1.0"; }

int eCog_StartUp(const char *logFilePath, const char *licenseUserToken, const char *licenseServer)
{
    (void)licenseServer;
    if (logFilePath) {
        FILE *log = fopen(logFilePath, "a");
        if (log) { fputs("engine start-up refused: no licence\n", log); fclose(log); }
    }
    return fail("Licence check failed: no licence could be obtained%s",
                licenseUserToken ? " for the given token" : " (no licence token)");
}

void eCog_ShutDown(void) {}

/* ---- rule set: "process NAME", "progress VAR", "class ID NAME MINHEIGHT MAXHEIGHT",
        "centers CLASSID VARPREFIX" ---- */
typedef struct { int id; char name[64]; double min, max; } rule_class;
static int g_rules_loaded;
static char g_process[64], g_progress[64], g_centers_prefix[64];
static int g_centers_class = -1;
static rule_class g_classes[MAX_ITEMS];
static int g_class_count;

static FILE *open_path(const char *path, const char *mode)
{
    char buffer[4096];
    snprintf(buffer, sizeof buffer, "%s", path ? path : "");
    for (char *c = buffer; *c; ++c) if (*c == '\\') *c = '/'; /* Windows separators */
    return fopen(buffer, mode);
}

int eCog_LoadRuleSet(const char *ruleSetPath)
{
    FILE *file = open_path(ruleSetPath, "r");
    if (!file) return fail("Cannot open rule set %s", ruleSetPath ? ruleSetPath : "(null)");
    char line[512];
    g_class_count = 0;
    g_process[0] = g_progress[0] = g_centers_prefix[0] = 0;
    g_centers_class = -1;
    while (fgets(line, sizeof line, file)) {
        rule_class c;
        if (sscanf(line, "class %d %63s %lf %lf", &c.id, c.name, &c.min, &c.max) == 4 && g_class_count < MAX_ITEMS)
            g_classes[g_class_count++] = c;
        else if (sscanf(line, "process %63s", g_process) == 1) {}
        else if (sscanf(line, "progress %63s", g_progress) == 1) {}
        else if (sscanf(line, "centers %d %63s", &g_centers_class, g_centers_prefix) == 2) {}
    }
    fclose(file);
    g_rules_loaded = 1;
    return OK;
}

/* ---- rule-set variables ---- */
typedef struct { char name[64]; int is_text; double value; char *text; int count; double *values; char **texts; } variable;
static variable g_vars[MAX_ITEMS];
static int g_var_count;

static variable *find_var(const char *name, int create)
{
    for (int i = 0; i < g_var_count; ++i)
        if (strcmp(g_vars[i].name, name) == 0) return &g_vars[i];
    if (!create || g_var_count == MAX_ITEMS) return NULL;
    variable *v = &g_vars[g_var_count++];
    memset(v, 0, sizeof *v);
    snprintf(v->name, sizeof v->name, "%s", name);
    return v;
}

static void clear_var(variable *v)
{
    free(v->text);
    free(v->values);
    for (int i = 0; v->texts && i < v->count; ++i) free(v->texts[i]);
    free(v->texts);
    v->text = NULL; v->values = NULL; v->texts = NULL; v->count = 0;
}

int eCog_ResetRuleSet(void)
{
    for (int i = 0; i < g_var_count; ++i) clear_var(&g_vars[i]);
    g_var_count = 0;
    return OK;
}

int eCog_SetVariableValDouble(const char *name, double value)
{
    variable *v = find_var(name, 1);
    if (!v) return fail("Too many variables");
    clear_var(v); v->is_text = 0; v->value = value;
    return OK;
}

int eCog_SetVariableValText(const char *name, const char *value)
{
    variable *v = find_var(name, 1);
    if (!v) return fail("Too many variables");
    clear_var(v); v->is_text = 1; v->text = strdup(value ? value : "");
    return OK;
}

int eCog_GetVariableValDouble(const char *name, double *value)
{
    variable *v = find_var(name, 0);
    if (!v) return fail("Variable %s does not exist", name);
    *value = v->is_text ? atof(v->text) : v->value;
    return OK;
}

int eCog_GetVariableValText(const char *name, const char **value)
{
    variable *v = find_var(name, 0);
    if (!v) return fail("Variable %s does not exist", name);
    if (!v->is_text) { free(v->text); v->text = malloc(32); snprintf(v->text, 32, "%g", v->value); }
    *value = v->text;
    return OK;
}

int eCog_SetArrayDouble(const char *name, const double *values, int count)
{
    variable *v = find_var(name, 1);
    if (!v) return fail("Too many variables");
    clear_var(v);
    v->values = malloc(sizeof(double) * (count > 0 ? count : 1));
    if (count > 0) memcpy(v->values, values, sizeof(double) * count);
    v->count = count;
    return OK;
}

int eCog_SetArrayText(const char *name, const char **values, int count)
{
    variable *v = find_var(name, 1);
    if (!v) return fail("Too many variables");
    clear_var(v);
    v->texts = calloc(count > 0 ? count : 1, sizeof(char *));
    for (int i = 0; i < count; ++i) v->texts[i] = strdup(values[i] ? values[i] : "");
    v->count = count;
    return OK;
}

int eCog_GetArraySize(const char *name, int *size)
{
    variable *v = find_var(name, 0);
    if (!v || (!v->values && !v->texts)) return fail("Array %s does not exist", name);
    *size = v->count;
    return OK;
}

int eCog_GetArrayValueDouble(const char *name, int index, double *value)
{
    variable *v = find_var(name, 0);
    if (!v || !v->values || index < 0 || index >= v->count) return fail("Array %s has no value %d", name, index);
    *value = v->values[index];
    return OK;
}

int eCog_GetArrayValueText(const char *name, int index, const char **value)
{
    variable *v = find_var(name, 0);
    if (!v || !v->texts || index < 0 || index >= v->count) return fail("Array %s has no value %d", name, index);
    *value = v->texts[index];
    return OK;
}

/* ---- project and point-cloud layers ---- */
typedef struct {
    char name[64], map[64];
    unsigned char db[16];
    unsigned char *clouds; /* count handles of 16 bytes */
    int cloud_count;
    long point_count;
    double *xyz;
    int *point_class; /* class id of each point after the analysis */
    unsigned char class_handle[16];
} cloud_layer;

static int g_project_open;
static cloud_layer g_layers[MAX_ITEMS];
static int g_layer_count;

static cloud_layer *find_layer(const char *name, const char *map)
{
    for (int i = 0; i < g_layer_count; ++i)
        if (strcmp(g_layers[i].name, name ? name : "") == 0 && strcmp(g_layers[i].map, map_of(map)) == 0)
            return &g_layers[i];
    return NULL;
}

static void free_layers(void)
{
    for (int i = 0; i < g_layer_count; ++i) {
        free(g_layers[i].clouds);
        free(g_layers[i].xyz);
        free(g_layers[i].point_class);
    }
    g_layer_count = 0;
}

static void free_vector_layers(void);

int eCog_CreateProject(void) { g_project_open = 1; return OK; }

int eCog_CreateProjectSetSize(double x, double y, double res, int w, int h)
{
    if (res <= 0 || w <= 0 || h <= 0) return fail("Invalid project size");
    (void)x; (void)y;
    g_project_open = 1;
    return OK;
}

int eCog_AddMapSetSize(const char *map, double x, double y, double res, int w, int h)
{
    if (!g_project_open) return fail("No project is open");
    (void)map;
    return eCog_CreateProjectSetSize(x, y, res, w, h);
}

void eCog_CloseProject(void)
{
    g_project_open = 0;
    free_layers();
    free_vector_layers();
}

int eCog_SaveProject(const char *path)
{
    if (!g_project_open) return fail("No project is open");
    FILE *file = open_path(path, "w");
    if (!file) return fail("Cannot write project %s", path ? path : "(null)");
    for (int i = 0; i < g_layer_count; ++i)
        fprintf(file, "cloud layer %s map %s points %ld\n", g_layers[i].name, g_layers[i].map, g_layers[i].point_count);
    fclose(file);
    return OK;
}

static int file_exists(const char *path)
{
    struct stat st;
    FILE *file = open_path(path, "r");
    if (file) fclose(file);
    return file != NULL && (path == NULL || stat(path, &st) != 0 || !S_ISDIR(st.st_mode));
}

int eCog_AddImage(const char *path, const char *layer, const char *map)
{
    (void)layer; (void)map;
    return file_exists(path) ? OK : fail("Cannot open image %s", path ? path : "(null)");
}

int eCog_AddThematic(const char *path, const char *attributes, const char *layer, const char *map)
{
    (void)attributes;
    return eCog_AddImage(path, layer, map);
}

typedef struct { void *data; int width, height, channels, type; } memory_image;

int eCog_AddMemoryImage(memory_image image, const char *layer, const char *map)
{
    (void)layer; (void)map;
    return image.data && image.width > 0 && image.height > 0 ? OK : fail("Invalid memory image");
}

typedef struct { double x, y, z, roll, pitch, heading; } frame_info;
typedef struct { memory_image image; frame_info info; } memory_camera_image;
typedef struct { const char *path; frame_info info; } camera_image;
typedef struct { double values[8]; int rotation_order, coordinate_system; } camera_info;

int eCog_AddMemoryCameraImage(const memory_camera_image *images, int count, camera_info info, const char *layer, const char *map)
{
    (void)info;
    for (int i = 0; i < count; ++i)
        if (eCog_AddMemoryImage(images[i].image, layer, map) != OK) return FAILED;
    return OK;
}

int eCog_AddCameraImage(const camera_image *images, int count, camera_info info, const char *layer, const char *map)
{
    (void)info;
    for (int i = 0; i < count; ++i)
        if (eCog_AddImage(images[i].path, layer, map) != OK) return FAILED;
    return OK;
}

int eCog_AddPointCloud(const char *path, const char *layer, const char *map)
{
    (void)layer; (void)map;
    return fail("Point cloud files are not read by this engine: %s", path ? path : "(null)");
}

int eCog_AddSDEPointCloud(const unsigned char *db, const unsigned char **clouds, int count, const char *layer, const char *map)
{
    if (!connect_sde()) return fail("No SDE library is connected to the engine");
    if (count <= 0 || !layer) return fail("No point cloud given");
    if (find_layer(layer, map) || g_layer_count == MAX_ITEMS) return fail("Cloud layer %s exists already", layer);
    cloud_layer *l = &g_layers[g_layer_count];
    memset(l, 0, sizeof *l);
    snprintf(l->name, sizeof l->name, "%s", layer);
    snprintf(l->map, sizeof l->map, "%s", map_of(map));
    memcpy(l->db, db, 16);
    l->clouds = malloc(16 * (size_t)count);
    l->cloud_count = count;
    long total = 0;
    for (int i = 0; i < count; ++i) {
        memcpy(l->clouds + 16 * i, clouds[i], 16);
        long n = g_read_points(clouds[i], NULL, 0);
        if (n < 0) { free(l->clouds); return fail("SDE cloud %d of layer %s cannot be read", i, layer); }
        total += n;
    }
    l->xyz = malloc(sizeof(double) * 3 * (size_t)(total > 0 ? total : 1));
    for (int i = 0, offset = 0; i < count; ++i)
        offset += (int)g_read_points(clouds[i], l->xyz + 3 * (size_t)offset, total - offset);
    l->point_count = total;
    g_layer_count++;
    return OK;
}

/* ---- analysis ---- */
static void store_centers(const cloud_layer *l)
{
    /* centers of the runs of points of one class, sorted along x or y (the longer extent) and split
       where a gap exceeds 0.3 */
    long n = 0;
    double *cx = malloc(sizeof(double) * (size_t)(l->point_count + 1)), *cy = malloc(sizeof(double) * (size_t)(l->point_count + 1)),
           *cz = malloc(sizeof(double) * (size_t)(l->point_count + 1));
    long *order = malloc(sizeof(long) * (size_t)(l->point_count + 1)), m = 0;
    for (long i = 0; i < l->point_count; ++i)
        if (l->point_class[i] == g_centers_class) order[m++] = i;
    double lo[2] = { INFINITY, INFINITY }, hi[2] = { -INFINITY, -INFINITY };
    for (long i = 0; i < m; ++i)
        for (int a = 0; a < 2; ++a) { lo[a] = fmin(lo[a], l->xyz[3 * order[i] + a]); hi[a] = fmax(hi[a], l->xyz[3 * order[i] + a]); }
    int axis = hi[1] - lo[1] > hi[0] - lo[0] ? 1 : 0;
    for (long i = 1; i < m; ++i) /* insertion sort along the axis */
        for (long j = i; j > 0 && l->xyz[3 * order[j] + axis] < l->xyz[3 * order[j - 1] + axis]; --j) {
            long t = order[j]; order[j] = order[j - 1]; order[j - 1] = t;
        }
    for (long start = 0; start < m;) {
        long end = start + 1;
        while (end < m && l->xyz[3 * order[end] + axis] - l->xyz[3 * order[end - 1] + axis] <= 0.3) ++end;
        double sx = 0, sy = 0, sz = 0;
        for (long k = start; k < end; ++k) { sx += l->xyz[3 * order[k]]; sy += l->xyz[3 * order[k] + 1]; sz += l->xyz[3 * order[k] + 2]; }
        cx[n] = sx / (end - start); cy[n] = sy / (end - start); cz[n] = sz / (end - start);
        ++n;
        start = end;
    }
    char name[96];
    snprintf(name, sizeof name, "%sX", g_centers_prefix); eCog_SetArrayDouble(name, cx, (int)n);
    snprintf(name, sizeof name, "%sY", g_centers_prefix); eCog_SetArrayDouble(name, cy, (int)n);
    snprintf(name, sizeof name, "%sZ", g_centers_prefix); eCog_SetArrayDouble(name, cz, (int)n);
    free(cx); free(cy); free(cz); free(order);
}

int eCog_Analyze(const char *procId)
{
    g_cancel = 0;
    if (!g_rules_loaded) return fail("No rule set is loaded");
    if (!g_project_open) return fail("No project is open");
    if (!procId || strcmp(procId, g_process) != 0) return fail("The rule set has no process %s", procId ? procId : "(null)");
    for (int i = 0; i < g_layer_count; ++i) {
        cloud_layer *l = &g_layers[i];
        double zmin = INFINITY;
        for (long p = 0; p < l->point_count; ++p) zmin = fmin(zmin, l->xyz[3 * p + 2]);
        free(l->point_class);
        l->point_class = calloc((size_t)(l->point_count + 1), sizeof(int));
        for (long p = 0; p < l->point_count; ++p) {
            if (g_cancel) return CANCELLED;
            double height = l->xyz[3 * p + 2] - zmin;
            for (int c = 0; c < g_class_count; ++c)
                if (height >= g_classes[c].min && height < g_classes[c].max) { l->point_class[p] = g_classes[c].id; break; }
        }
        if (g_centers_class >= 0) store_centers(l);
    }
    if (g_progress[0]) eCog_SetVariableValDouble(g_progress, 100);
    return OK;
}

int eCog_SetCancelAnalyze(void) { g_cancel = 1; return OK; }

static int analysed_layer(const char *name, const char *map, cloud_layer **layer)
{
    *layer = find_layer(name, map);
    if (!*layer) return fail("Cloud layer %s does not exist", name ? name : "(null)");
    if (!(*layer)->point_class) return fail("Cloud layer %s is not classified", name);
    return OK;
}

int eCog_GetPointCloudNumberOfClasses(const char *name, int *count, const char *map)
{
    cloud_layer *l;
    if (analysed_layer(name, map, &l) != OK) return FAILED;
    *count = g_class_count;
    return OK;
}

int eCog_GetPointCloudClass(const char *name, int index, int *classId, const char *map)
{
    cloud_layer *l;
    if (analysed_layer(name, map, &l) != OK) return FAILED;
    if (index < 0 || index >= g_class_count) return fail("Class index %d out of range", index);
    *classId = g_classes[index].id;
    return OK;
}

int eCog_GetPointCloudClassSDEHandle(const char *name, int index, unsigned char **handle, const char *map, int own)
{
    cloud_layer *l;
    (void)own;
    if (analysed_layer(name, map, &l) != OK) return FAILED;
    if (index < 0 || index >= g_class_count) return fail("Class index %d out of range", index);
    if (!connect_sde()) return fail("No SDE library is connected to the engine");
    unsigned char *keep = malloc((size_t)(l->point_count + 1));
    for (long p = 0; p < l->point_count; ++p) keep[p] = l->point_class[p] == g_classes[index].id;
    long result = g_make_cloud(l->clouds, l->cloud_count, keep, l->class_handle);
    free(keep);
    if (result != 0) return fail("The class cloud of %s cannot be created", g_classes[index].name);
    *handle = l->class_handle;
    return OK;
}

int eCog_GetTFCUDAInfo(int *driver, int *required)
{
    *driver = 0;
    *required = 11000;
    return OK;
}

int eCog_SetTFCPUOnly(int cpuOnly) { (void)cpuOnly; return OK; }

/* ---- models: a model file holds one "ID NAME" line per class ---- */
int eCog_GetPointCloudModelState(const char *path) { return file_exists(path) ? 0 : 1; }

int eCog_GetPointCloudModelClassList(const char *path, char ***names, int **ids, int *count)
{
    FILE *file = open_path(path, "r");
    if (!file) return fail("Model files missing: %s", path ? path : "(null)");
    *names = calloc(MAX_ITEMS, sizeof(char *));
    *ids = calloc(MAX_ITEMS, sizeof(int));
    *count = 0;
    char line[256], name[128];
    int id;
    while (*count < MAX_ITEMS && fgets(line, sizeof line, file))
        if (sscanf(line, "%d %127s", &id, name) == 2) {
            (*names)[*count] = strdup(name);
            (*ids)[(*count)++] = id;
        }
    fclose(file);
    return OK;
}

void eCog_FreePointCloudModelClassList(char **names, int *ids, int count)
{
    for (int i = 0; i < count; ++i) free(names[i]);
    free(names);
    free(ids);
}

/* ---- vector layers ---- */
typedef struct { ecog_point *points; int count; } ring;
typedef struct { ring outline; ring *holes; int hole_count; attr_val *values; } vector;
typedef struct { char name[64]; int type; } attr_def;
typedef struct vector_layer {
    char name[64], map[64];
    int type;
    attr_def attrs[MAX_ITEMS];
    int attr_count;
    vector **vectors;
    int vector_count;
} vector_layer;

static vector_layer *g_vector_layers[MAX_ITEMS];
static int g_vector_layer_count;

static void free_vector_layers(void)
{
    for (int i = 0; i < g_vector_layer_count; ++i) {
        vector_layer *l = g_vector_layers[i];
        for (int v = 0; v < l->vector_count; ++v) {
            vector *vec = l->vectors[v];
            free(vec->outline.points);
            for (int h = 0; h < vec->hole_count; ++h) free(vec->holes[h].points);
            free(vec->holes);
            for (int a = 0; a < l->attr_count; ++a) free((char *)vec->values[a].str);
            free(vec->values);
            free(vec);
        }
        free(l->vectors);
        free(l);
    }
    g_vector_layer_count = 0;
}

int eCog_vector_getLayer(const char *name, vector_layer **layer, const char *map)
{
    for (int i = 0; i < g_vector_layer_count; ++i)
        if (strcmp(g_vector_layers[i]->name, name ? name : "") == 0 && strcmp(g_vector_layers[i]->map, map_of(map)) == 0) {
            *layer = g_vector_layers[i];
            return OK;
        }
    return fail("Vector layer %s does not exist", name ? name : "(null)");
}

int eCog_vector_createLayer(const char *name, int type, vector_layer **layer, const char *map)
{
    vector_layer *existing;
    if (!g_project_open) return fail("No project is open");
    if (eCog_vector_getLayer(name, &existing, map) == OK || g_vector_layer_count == MAX_ITEMS)
        return fail("Vector layer %s exists already", name);
    vector_layer *l = calloc(1, sizeof *l);
    snprintf(l->name, sizeof l->name, "%s", name ? name : "");
    snprintf(l->map, sizeof l->map, "%s", map_of(map));
    l->type = type;
    g_vector_layers[g_vector_layer_count++] = l;
    *layer = l;
    return OK;
}

int eCog_vector_getType(vector_layer *layer, int *type) { *type = layer->type; return OK; }

int eCog_vector_getVectorCount(vector_layer *layer, int *count) { *count = layer->vector_count; return OK; }

int eCog_vector_getVector(vector_layer *layer, int index, vector **result)
{
    if (index < 0 || index >= layer->vector_count) return fail("Vector index %d out of range", index);
    *result = layer->vectors[index];
    return OK;
}

int eCog_vector_getAttributeCount(vector_layer *layer, int *count) { *count = layer->attr_count; return OK; }

int eCog_vector_getAttributeName(vector_layer *layer, int index, const char **name)
{
    if (index < 0 || index >= layer->attr_count) return fail("Attribute index %d out of range", index);
    *name = layer->attrs[index].name;
    return OK;
}

int eCog_vector_getAttributeType(vector_layer *layer, int index, int *type)
{
    if (index < 0 || index >= layer->attr_count) return fail("Attribute index %d out of range", index);
    *type = layer->attrs[index].type;
    return OK;
}

int eCog_vector_addAttributeDef(vector_layer *layer, const char *name, int type)
{
    if (layer->vector_count > 0) return fail("Attributes must be defined before the first vector");
    if (layer->attr_count == MAX_ITEMS) return fail("Too many attributes");
    snprintf(layer->attrs[layer->attr_count].name, 64, "%s", name ? name : "");
    layer->attrs[layer->attr_count++].type = type;
    return OK;
}

static ring copy_ring(point_array points)
{
    ring r = { malloc(sizeof(ecog_point) * (size_t)(points.count > 0 ? points.count : 1)), points.count };
    if (points.count > 0) memcpy(r.points, points.points, sizeof(ecog_point) * (size_t)points.count);
    return r;
}

int eCog_vector_addVector(vector_layer *layer, point_array points, hole_array holes, const attr_val *values)
{
    if (points.count <= 0) return fail("A vector needs points");
    vector *v = calloc(1, sizeof *v);
    v->outline = copy_ring(points);
    v->holes = calloc((size_t)(holes.count > 0 ? holes.count : 1), sizeof(ring));
    for (int h = 0; h < holes.count; ++h) v->holes[h] = copy_ring(holes.holes[h]);
    v->hole_count = holes.count;
    v->values = calloc((size_t)(layer->attr_count > 0 ? layer->attr_count : 1), sizeof(attr_val));
    for (int a = 0; a < layer->attr_count; ++a) {
        v->values[a] = values[a];
        v->values[a].str = values[a].str ? strdup(values[a].str) : NULL;
    }
    layer->vectors = realloc(layer->vectors, sizeof(vector *) * (size_t)(layer->vector_count + 1));
    layer->vectors[layer->vector_count++] = v;
    return OK;
}

static int find_attr(vector *v, int index, attr_val **value)
{
    for (int i = 0; i < g_vector_layer_count; ++i)
        for (int k = 0; k < g_vector_layers[i]->vector_count; ++k)
            if (g_vector_layers[i]->vectors[k] == v) {
                if (index < 0 || index >= g_vector_layers[i]->attr_count) return fail("Attribute index %d out of range", index);
                *value = &v->values[index];
                return OK;
            }
    return fail("Unknown vector");
}

int eCog_vector_getAttributeValStr(vector *v, int index, const char **value)
{
    attr_val *a;
    if (find_attr(v, index, &a) != OK) return FAILED;
    *value = a->str ? a->str : "";
    return OK;
}

int eCog_vector_getAttributeValDbl(vector *v, int index, double *value)
{
    attr_val *a;
    if (find_attr(v, index, &a) != OK) return FAILED;
    *value = a->dbl;
    return OK;
}

int eCog_vector_getPointCount(vector *v, int *count) { *count = v->outline.count; return OK; }

int eCog_vector_getPoint(vector *v, int index, ecog_point *point)
{
    if (index < 0 || index >= v->outline.count) return fail("Point index %d out of range", index);
    *point = v->outline.points[index];
    return OK;
}

int eCog_vector_getHoleCount(vector *v, int *count) { *count = v->hole_count; return OK; }

int eCog_vector_getHole(vector *v, int index, ring **hole)
{
    if (index < 0 || index >= v->hole_count) return fail("Hole index %d out of range", index);
    *hole = &v->holes[index];
    return OK;
}

int eCog_vector_getHolePointCount(ring *hole, int *count) { *count = hole->count; return OK; }

int eCog_vector_getHolePoint(ring *hole, int index, ecog_point *point)
{
    if (index < 0 || index >= hole->count) return fail("Point index %d out of range", index);
    *point = hole->points[index];
    return OK;
}
