/*
 * Stand-in for the streaming client's native library (radepna.dll), and for kernel32's
 * LoadLibrary with which DazzleStreaming probes for it; mapped for Mono by <dllmap> in
 * DazzleStreaming.dll.config. It deploys packages for real into a local store folder:
 * $RADEPNA_STORE, else ~/.radepna. Each deployed app has a folder there, named after its RID in
 * lower case, holding a copy of the package folder and a small "app.meta" file of Name=Value lines
 * (Rid, FriendlyName, InitialApp, Farm, Package, LicensePeriod, Renewed, Percent).
 *
 * A .rad file is UTF-16 (as DazzleStreaming writes it) or UTF-8, of Name=Value lines; it names the
 * app (BrowserName), FriendlyName, InitialApp, Farm, optionally LicensePeriod (days, 30 when
 * missing), and PackageLocation, the package's .profile: its folder is what is deployed. A deploy
 * is refused with a not-found code when that folder or the .profile is missing, and with the first
 * code of the range that the downloader counts as permanent when the .profile holds no Target.
 *
 * LoadLibrary gives a handle for "radepna.dll" (this library) and for a file that dlopen can load,
 * and NULL otherwise, so a Config.ObrotroRadePnaDll that names no library reports the client
 * missing. The list of deploys in progress is guarded by one mutex: the job-queue thread starts
 * deploys, the worker thread and the app's thread (through Retry) read and close them.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define ERROR_FILE_NOT_FOUND 2u
#define ERROR_PATH_NOT_FOUND 3u
#define ERROR_INVALID_DATA 13u
#define ERROR_NOT_FOUND 1168u
/* The first of the codes that the downloader counts as permanent: no Target in the .profile. */
#define ERROR_NO_SUITABLE_TARGET 234881425u
#define MAXTEXT 4096

typedef struct {
    uint16_t *pszBrowserName;
    uint16_t *pszFriendlyName;
    uint16_t *pszInitialApp;
    uint16_t *pszFarm;
    uint16_t *pszPkgLocation;
    void *hIcon;
    uint32_t dwLicenseDaysLeft;
    uint32_t dwLicensePeriod;
    uint32_t dwDownloadPercent;
} RADE_OFFLINE_APP;

/* Name=Value pairs of a .rad or app.meta file. */
typedef struct {
    char rid[MAXTEXT], friendly[MAXTEXT], initial[MAXTEXT], farm[MAXTEXT], package[MAXTEXT];
    long period, renewed, percent;
} App;

/* One deploy in progress: the files still to copy, one per status call. */
typedef struct Deploy {
    struct Deploy *next;
    App app;
    char src[MAXTEXT], meta[MAXTEXT];
    char **files;
    size_t count, done;
} Deploy;

/* The deploys in progress, changed and read by the job-queue, worker and app threads. */
static Deploy *deploys;
static pthread_mutex_t deploys_lock = PTHREAD_MUTEX_INITIALIZER;

static void store_dir(char *out)
{
    const char *store = getenv("RADEPNA_STORE");
    if (store && *store)
        snprintf(out, MAXTEXT, "%s", store);
    else
        snprintf(out, MAXTEXT, "%s/.radepna", getenv("HOME") ? getenv("HOME") : ".");
}

/* The app's folder in the store: the RID in lower case, path separators replaced. */
static void app_dir(const char *rid, char *out)
{
    char store[MAXTEXT];
    size_t n;
    store_dir(store);
    n = (size_t)snprintf(out, MAXTEXT, "%s/", store);
    for (; *rid && n + 1 < MAXTEXT; rid++)
        out[n++] = (*rid == '/' || *rid == '\\') ? '_' : (char)((*rid >= 'A' && *rid <= 'Z') ? *rid + 32 : *rid);
    out[n] = 0;
}

static void make_dirs(const char *path)
{
    char tmp[MAXTEXT];
    char *p;
    snprintf(tmp, sizeof tmp, "%s", path);
    for (p = tmp + 1; *p; p++)
        if (*p == '/') {
            *p = 0;
            mkdir(tmp, 0755);
            *p = '/';
        }
    mkdir(tmp, 0755);
}

/* UTF-16 (of the managed caller) to UTF-8. */
static void from_utf16(const uint16_t *s, size_t len, char *out, size_t size)
{
    size_t n = 0, i;
    for (i = 0; i < len && s[i] && n + 4 < size; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < len && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) out[n++] = (char)c;
        else if (c < 0x800) { out[n++] = (char)(0xC0 | c >> 6); out[n++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { out[n++] = (char)(0xE0 | c >> 12); out[n++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[n++] = (char)(0x80 | (c & 0x3F)); }
        else { out[n++] = (char)(0xF0 | c >> 18); out[n++] = (char)(0x80 | ((c >> 12) & 0x3F)); out[n++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    out[n] = 0;
}

static void from_wide(const uint16_t *s, char *out)
{
    size_t len = 0;
    while (s && s[len]) len++;
    from_utf16(s, len, out, MAXTEXT);
}

/* UTF-8 to a new UTF-16 string for the managed caller. */
static uint16_t *to_utf16(const char *s)
{
    size_t len = strlen(s), n = 0, i = 0;
    uint16_t *out = calloc(len * 2 + 1, sizeof(uint16_t));
    while (i < len) {
        unsigned char b = (unsigned char)s[i];
        uint32_t c;
        int extra = b >= 0xF0 ? 3 : b >= 0xE0 ? 2 : b >= 0xC0 ? 1 : 0;
        c = extra == 3 ? (b & 0x07u) : extra == 2 ? (b & 0x0Fu) : extra == 1 ? (b & 0x1Fu) : b;
        for (i++; extra-- > 0 && i < len; i++)
            c = (c << 6) | ((unsigned char)s[i] & 0x3Fu);
        if (c >= 0x10000) {
            out[n++] = (uint16_t)(0xD800 + ((c - 0x10000) >> 10));
            out[n++] = (uint16_t)(0xDC00 + ((c - 0x10000) & 0x3FF));
        } else
            out[n++] = (uint16_t)c;
    }
    return out;
}

/* A file's text as UTF-8, from UTF-16 (with its byte order mark) or UTF-8; NULL when it can't be
 * read. The caller frees it. */
static char *read_text(const char *path)
{
    FILE *f = fopen(path, "rb");
    long size;
    char *raw, *text;
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    size = ftell(f);
    fseek(f, 0, SEEK_SET);
    raw = malloc((size_t)size + 2);
    size = (long)fread(raw, 1, (size_t)size, f);
    fclose(f);
    raw[size] = raw[size + 1] = 0;
    text = malloc((size_t)size * 2 + 4);
    if (size >= 2 && (unsigned char)raw[0] == 0xFF && (unsigned char)raw[1] == 0xFE) {
        size_t count = (size_t)(size - 2) / 2, i;
        uint16_t *wide = malloc((count + 1) * sizeof(uint16_t));
        for (i = 0; i < count; i++)
            wide[i] = (uint16_t)((unsigned char)raw[2 + 2 * i] | (unsigned char)raw[3 + 2 * i] << 8);
        from_utf16(wide, count, text, (size_t)size * 2 + 4);
        free(wide);
    } else
        strcpy(text, raw);
    free(raw);
    return text;
}

/* Whether a .profile's text holds a Target element. */
static int has_target(const char *text)
{
    const char *at;
    for (at = strstr(text, "<Target"); at; at = strstr(at + 1, "<Target"))
        if (strchr(">/ \t\r\n", at[7]) && at[7]) return 1;
    return 0;
}

/* Reads Name=Value lines into app; returns 0 when the file can't be read. */
static int read_pairs(const char *path, App *app)
{
    char *text = read_text(path), *line, *save;
    if (!text) return 0;
    memset(app, 0, sizeof *app);
    app->period = 30;
    for (line = strtok_r(text, "\r\n", &save); line; line = strtok_r(NULL, "\r\n", &save)) {
        char *eq = strchr(line, '=');
        if (!eq) continue;
        *eq++ = 0;
        if (!strcmp(line, "BrowserName") || !strcmp(line, "Rid")) snprintf(app->rid, MAXTEXT, "%s", eq);
        else if (!strcmp(line, "FriendlyName")) snprintf(app->friendly, MAXTEXT, "%s", eq);
        else if (!strcmp(line, "InitialApp")) snprintf(app->initial, MAXTEXT, "%s", eq);
        else if (!strcmp(line, "Farm")) snprintf(app->farm, MAXTEXT, "%s", eq);
        else if (!strcmp(line, "PackageLocation") || !strcmp(line, "Package")) snprintf(app->package, MAXTEXT, "%s", eq);
        else if (!strcmp(line, "LicensePeriod")) app->period = atol(eq);
        else if (!strcmp(line, "Renewed")) app->renewed = atol(eq);
        else if (!strcmp(line, "Percent")) app->percent = atol(eq);
    }
    free(text);
    return 1;
}

/* Written beside and renamed over the old file, so a reader never sees half of it. */
static void write_meta(const char *path, const App *app)
{
    char tmp[MAXTEXT + 8];
    FILE *f;
    snprintf(tmp, sizeof tmp, "%s.new", path);
    if (!(f = fopen(tmp, "w"))) return;
    fprintf(f, "Rid=%s\nFriendlyName=%s\nInitialApp=%s\nFarm=%s\nPackage=%s\nLicensePeriod=%ld\nRenewed=%ld\nPercent=%ld\n",
            app->rid, app->friendly, app->initial, app->farm, app->package, app->period, app->renewed, app->percent);
    fclose(f);
    rename(tmp, path);
}

/* Adds the files below dir (relative to root) to the deploy's list. */
static void list_files(Deploy *d, const char *root, const char *rel)
{
    char path[MAXTEXT];
    DIR *dir;
    struct dirent *e;
    snprintf(path, sizeof path, "%s%s%s", root, *rel ? "/" : "", rel);
    if (!(dir = opendir(path))) return;
    while ((e = readdir(dir))) {
        char child[MAXTEXT], full[MAXTEXT];
        struct stat st;
        if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, "..")) continue;
        snprintf(child, sizeof child, "%s%s%s", rel, *rel ? "/" : "", e->d_name);
        snprintf(full, sizeof full, "%s/%s", root, child);
        if (stat(full, &st) != 0) continue;
        if (S_ISDIR(st.st_mode))
            list_files(d, root, child);
        else {
            d->files = realloc(d->files, (d->count + 1) * sizeof(char *));
            d->files[d->count++] = strdup(child);
        }
    }
    closedir(dir);
}

/* A handle for radepna.dll (this library) or for a file that dlopen can load; NULL otherwise. */
void *LoadLibrary(const char *fileName)
{
    Dl_info self;
    if (fileName && !strcasecmp(fileName, "radepna.dll") && dladdr((void *)LoadLibrary, &self))
        return dlopen(self.dli_fname, RTLD_LAZY);
    return fileName ? dlopen(fileName, RTLD_LAZY) : NULL;
}

uint32_t RadePNA_DeployStart(const uint16_t *radFileName, void **handle, int fIsRadFile)
{
    char rad[MAXTEXT], dir[MAXTEXT], *slash, *profile;
    Deploy *d = calloc(1, sizeof *d);
    struct stat st;
    int target;
    (void)fIsRadFile;
    *handle = NULL;
    from_wide(radFileName, rad);
    if (!read_pairs(rad, &d->app)) { free(d); return ERROR_FILE_NOT_FOUND; }
    if (!*d->app.rid || !*d->app.package) { free(d); return ERROR_INVALID_DATA; }
    snprintf(d->src, MAXTEXT, "%s", d->app.package);
    if ((slash = strrchr(d->src, '/'))) *slash = 0;
    if (stat(d->src, &st) != 0 || !S_ISDIR(st.st_mode)) { free(d); return ERROR_PATH_NOT_FOUND; }
    if (!(profile = read_text(d->app.package))) { free(d); return ERROR_FILE_NOT_FOUND; }
    target = has_target(profile);
    free(profile);
    if (!target) { free(d); return ERROR_NO_SUITABLE_TARGET; }
    list_files(d, d->src, "");
    app_dir(d->app.rid, dir);
    snprintf(d->meta, MAXTEXT, "%s/app.meta", dir);
    slash = strrchr(d->src, '/');
    snprintf(d->app.package, MAXTEXT, "%s/%s", dir, slash ? slash + 1 : d->src);
    make_dirs(d->app.package);
    d->app.renewed = (long)time(NULL);
    d->app.percent = d->count == 0 ? 100 : 0;
    write_meta(d->meta, &d->app);
    pthread_mutex_lock(&deploys_lock);
    d->next = deploys;
    deploys = d;
    pthread_mutex_unlock(&deploys_lock);
    *handle = d;
    return 0;
}

static Deploy *find_deploy(void *handle)
{
    Deploy *d;
    for (d = deploys; d && d != handle; d = d->next);
    return d;
}

/* Copies the next file of the deploy and reports the share copied so far. */
uint32_t RadePNA_DeployStatus(void *handle, uint32_t *percentage)
{
    uint32_t rc = 0;
    Deploy *d;
    pthread_mutex_lock(&deploys_lock);
    if (!(d = find_deploy(handle))) rc = ERROR_NOT_FOUND;
    else if (d->done < d->count) {
        char from[MAXTEXT], to[MAXTEXT], buf[65536], *slash;
        FILE *in, *out;
        size_t n;
        snprintf(from, sizeof from, "%s/%s", d->src, d->files[d->done]);
        snprintf(to, sizeof to, "%s/%s", d->app.package, d->files[d->done]);
        if ((slash = strrchr(to, '/'))) { *slash = 0; make_dirs(to); *slash = '/'; }
        in = fopen(from, "rb");
        out = fopen(to, "wb");
        if (!in || !out) {
            if (in) fclose(in);
            if (out) fclose(out);
            rc = ERROR_FILE_NOT_FOUND;
        } else {
            while ((n = fread(buf, 1, sizeof buf, in)) > 0) fwrite(buf, 1, n, out);
            fclose(in);
            fclose(out);
            d->done++;
            d->app.percent = (long)(d->done * 100 / d->count);
            write_meta(d->meta, &d->app);
        }
    }
    if (rc == 0) *percentage = (uint32_t)d->app.percent;
    pthread_mutex_unlock(&deploys_lock);
    return rc;
}

uint32_t RadePNA_DeployClose(void *handle)
{
    Deploy **p;
    size_t i;
    pthread_mutex_lock(&deploys_lock);
    for (p = &deploys; *p && *p != handle; p = &(*p)->next);
    if (!*p) { pthread_mutex_unlock(&deploys_lock); return ERROR_NOT_FOUND; }
    *p = ((Deploy *)handle)->next;
    pthread_mutex_unlock(&deploys_lock);
    for (i = 0; i < ((Deploy *)handle)->count; i++) free(((Deploy *)handle)->files[i]);
    free(((Deploy *)handle)->files);
    free(handle);
    return 0;
}

uint32_t RadePNA_OfflineAppsEnum(void **offlineAppData, uint32_t *count)
{
    char store[MAXTEXT];
    DIR *dir;
    struct dirent *e;
    RADE_OFFLINE_APP *apps = NULL;
    uint32_t n = 0;
    store_dir(store);
    if ((dir = opendir(store))) {
        while ((e = readdir(dir))) {
            char meta[MAXTEXT];
            App app;
            long days;
            if (e->d_name[0] == '.') continue;
            snprintf(meta, sizeof meta, "%s/%s/app.meta", store, e->d_name);
            if (!read_pairs(meta, &app)) continue;
            apps = realloc(apps, (n + 1) * sizeof *apps);
            memset(&apps[n], 0, sizeof *apps);
            days = app.period - ((long)time(NULL) - app.renewed) / 86400;
            apps[n].pszBrowserName = to_utf16(app.rid);
            apps[n].pszFriendlyName = to_utf16(app.friendly);
            apps[n].pszInitialApp = to_utf16(app.initial);
            apps[n].pszFarm = to_utf16(app.farm);
            apps[n].pszPkgLocation = to_utf16(app.package);
            apps[n].dwLicenseDaysLeft = (uint32_t)(days < 0 ? 0 : days);
            apps[n].dwLicensePeriod = (uint32_t)app.period;
            apps[n].dwDownloadPercent = (uint32_t)app.percent;
            n++;
        }
        closedir(dir);
    }
    *offlineAppData = apps;
    *count = n;
    return 0;
}

void RadePNA_OfflineAppsFree(void *offlineAppData, uint32_t count)
{
    RADE_OFFLINE_APP *apps = offlineAppData;
    uint32_t i;
    for (i = 0; i < count; i++) {
        free(apps[i].pszBrowserName);
        free(apps[i].pszFriendlyName);
        free(apps[i].pszInitialApp);
        free(apps[i].pszFarm);
        free(apps[i].pszPkgLocation);
    }
    free(apps);
}

/* Starts the licence period of the app the .rad file names again from now. */
uint32_t RadePNA_RenewOfflineLicense(const uint16_t *radFileName)
{
    char rad[MAXTEXT], dir[MAXTEXT], meta[MAXTEXT];
    App fromRad, app;
    from_wide(radFileName, rad);
    if (!read_pairs(rad, &fromRad)) return ERROR_FILE_NOT_FOUND;
    app_dir(fromRad.rid, dir);
    snprintf(meta, sizeof meta, "%s/app.meta", dir);
    if (!read_pairs(meta, &app)) return ERROR_NOT_FOUND;
    app.renewed = (long)time(NULL);
    write_meta(meta, &app);
    return 0;
}

static void remove_tree(const char *path)
{
    DIR *dir = opendir(path);
    struct dirent *e;
    if (dir) {
        while ((e = readdir(dir))) {
            char child[MAXTEXT];
            if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, "..")) continue;
            snprintf(child, sizeof child, "%s/%s", path, e->d_name);
            remove_tree(child);
        }
        closedir(dir);
        rmdir(path);
    } else
        unlink(path);
}

/* Removes the deployed app named by its RID. */
uint32_t RadePNA_OfflineAppDelete(const uint16_t *appName)
{
    char rid[MAXTEXT], dir[MAXTEXT];
    struct stat st;
    from_wide(appName, rid);
    app_dir(rid, dir);
    if (stat(dir, &st) != 0) return ERROR_NOT_FOUND;
    remove_tree(dir);
    return 0;
}
