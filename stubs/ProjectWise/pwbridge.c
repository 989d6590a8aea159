/*
 * ProjectWise stand-in: a small working replacement, in one native library, for both the
 * ProjectWise bridge pwbridge.dll and the ProjectWise server behind it. Neither can be had here.
 *
 * It exports the PwFunctions entries that pwbridge.net's PwBridge calls, with the signatures as
 * Mono marshals them: CharSet.Unicode strings are UTF-16 (uint16_t), bool is a 4-byte int,
 * a StringBuilder arrives as a uint16_t buffer, ref IntPtr as void**, string[] as uint16_t*[].
 *
 * The datasource is a folder (PW_DATASOURCE, default pwdatasource in the temp folder): its Documents/
 * subfolders are the projects and their files the documents. Ids, check-outs and applications
 * are kept in the datasource's file .pwbridge, so they survive a restart. A check-out copies the
 * document into the working directory (PW_WORKDIR, default pwworkdir in the temp folder). A document's URI is
 * pw://localhost:<datasource>/Documents/<folder path>/<name>. Sign-in is not rebuilt: the current
 * OS user is signed in. Dialogs are console stand-ins: they ask on standard error and read the
 * answer from standard input, where an empty line or the end of input cancels.
 */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))
#define MAXPATH 4096

typedef uint16_t wchar16;

/* A document item, moniker or GUID: the ids of a project and of a document (0: the project). */
typedef struct { int32_t proj, doc; } Ref;

typedef struct { int id, seen; char path[MAXPATH]; } Project; /* path below Documents, "" for Documents */
typedef struct { int id, proj, seen; long long user; char name[256]; char local[MAXPATH]; } Document;
typedef struct { int id; char name[64]; } Application;

enum { DIALOG_SUCCESS = 1, DIALOG_CANCEL = 2, DIALOG_ABORT = 3 };

static Project *projects;
static Document *documents;
static Application *applications;
static int nprojects, ndocuments, napplications, selected_project = -1;
static char ds_dir[MAXPATH], docs_dir[MAXPATH], work_dir[MAXPATH], db_path[MAXPATH];
static intptr_t error_id;
static wchar16 error_message[256], error_detail[MAXPATH], result_text[MAXPATH];

/* ---------- text ---------- */

static char *to_utf8(const wchar16 *s)
{
    size_t n = 0;
    while (s && s[n]) n++;
    char *out = malloc(n * 3 + 1), *o = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) *o++ = c;
        else if (c < 0x800) { *o++ = 0xC0 | c >> 6; *o++ = 0x80 | (c & 63); }
        else if (c < 0x10000) { *o++ = 0xE0 | c >> 12; *o++ = 0x80 | (c >> 6 & 63); *o++ = 0x80 | (c & 63); }
        else { *o++ = 0xF0 | c >> 18; *o++ = 0x80 | (c >> 12 & 63); *o++ = 0x80 | (c >> 6 & 63); *o++ = 0x80 | (c & 63); }
    }
    *o = 0;
    return out;
}

/* Writes s as UTF-16 into out, at most size units with the terminating 0; returns the units written. */
static size_t put_utf16(wchar16 *out, size_t size, const char *s)
{
    const unsigned char *p = (const unsigned char *)s;
    size_t n = 0;
    while (*p && n + 1 < size) {
        uint32_t c = *p++;
        if (c >= 0xF0) { c = (c & 7) << 18; c |= (*p++ & 63) << 12; c |= (*p++ & 63) << 6; c |= *p++ & 63; }
        else if (c >= 0xE0) { c = (c & 15) << 12; c |= (*p++ & 63) << 6; c |= *p++ & 63; }
        else if (c >= 0xC0) { c = (c & 31) << 6; c |= *p++ & 63; }
        if (c >= 0x10000) {
            if (n + 2 >= size) break;
            out[n++] = 0xD800 + ((c - 0x10000) >> 10);
            c = 0xDC00 + ((c - 0x10000) & 0x3FF);
        }
        out[n++] = c;
    }
    if (size) out[n] = 0;
    return n;
}

static wchar16 *new_utf16(const char *s)
{
    size_t size = strlen(s) + 1;
    wchar16 *out = malloc(size * sizeof(wchar16));
    put_utf16(out, size, s);
    return out;
}

/* A returned string that the caller reads before the next call and does not free. */
static wchar16 *result(const char *s)
{
    put_utf16(result_text, MAXPATH, s);
    return result_text;
}

static void fail(int id, const char *message, const char *detail)
{
    error_id = id;
    put_utf16(error_message, 256, message);
    put_utf16(error_detail, MAXPATH, detail ? detail : "");
}

/* Folder paths are accepted as A\B\ or A/B/ and kept as A/B. */
static void normalize(char *path)
{
    char *o = path;
    for (char *p = path; *p; p++) {
        char c = *p == '\\' ? '/' : *p;
        if (c == '/' && (o == path || o[-1] == '/')) continue;
        *o++ = c;
    }
    if (o > path && o[-1] == '/') o--;
    *o = 0;
}

/* ---------- arrays handed out: a hidden count before the first item ---------- */

static void *new_array(int count, size_t item)
{
    intptr_t *block = calloc(1, sizeof(intptr_t) + (count ? count : 1) * item);
    block[0] = count;
    return block + 1;
}

static int array_count(void *array) { return array ? (int)((intptr_t *)array)[-1] : 0; }

static void free_array(void *array) { if (array) free((intptr_t *)array - 1); }

/* ---------- files ---------- */

static void make_dirs(const char *path)
{
    char buf[MAXPATH];
    snprintf(buf, sizeof buf, "%s", path);
    for (char *p = buf + 1; *p; p++)
        if (*p == '/') { *p = 0; mkdir(buf, 0777); *p = '/'; }
    mkdir(buf, 0777);
}

static int copy_file(const char *from, const char *to)
{
    FILE *in = fopen(from, "rb");
    if (!in) return 0;
    char dir[MAXPATH];
    snprintf(dir, sizeof dir, "%s", to);
    char *slash = strrchr(dir, '/');
    if (slash) { *slash = 0; make_dirs(dir); }
    FILE *out = fopen(to, "wb");
    if (!out) { fclose(in); return 0; }
    char buf[65536];
    size_t n;
    while ((n = fread(buf, 1, sizeof buf, in)) > 0) fwrite(buf, 1, n, out);
    fclose(in);
    return fclose(out) == 0;
}

static void folders(void)
{
    const char *tmp = getenv("TMPDIR") ? getenv("TMPDIR") : "/tmp";
    if (getenv("PW_DATASOURCE")) snprintf(ds_dir, sizeof ds_dir, "%s", getenv("PW_DATASOURCE"));
    else snprintf(ds_dir, sizeof ds_dir, "%s/pwdatasource", tmp);
    if (getenv("PW_WORKDIR")) snprintf(work_dir, sizeof work_dir, "%s", getenv("PW_WORKDIR"));
    else snprintf(work_dir, sizeof work_dir, "%s/pwworkdir", tmp);
    for (char *dir = ds_dir; dir; dir = dir == ds_dir ? work_dir : NULL)
        for (size_t n = strlen(dir); n > 1 && dir[n - 1] == '/'; n--) dir[n - 1] = 0;
    if (ds_dir[0] != '/') {
        char cwd[MAXPATH / 2], rel[MAXPATH / 2];
        snprintf(rel, sizeof rel, "%s", ds_dir);
        snprintf(ds_dir, sizeof ds_dir, "%s/%s", getcwd(cwd, sizeof cwd) ? cwd : "", rel);
    }
    snprintf(docs_dir, sizeof docs_dir, "%s/Documents", ds_dir);
    snprintf(db_path, sizeof db_path, "%s/.pwbridge", ds_dir);
    make_dirs(docs_dir);
    make_dirs(work_dir);
}

/* ---------- the datasource: ids kept in .pwbridge, matched with the folders on each call ---------- */

static int next_id(void)
{
    int id = 0;
    for (int i = 0; i < nprojects; i++) if (projects[i].id > id) id = projects[i].id;
    for (int i = 0; i < ndocuments; i++) if (documents[i].id > id) id = documents[i].id;
    for (int i = 0; i < napplications; i++) if (applications[i].id > id) id = applications[i].id;
    return id + 1;
}

static Project *project_by_path(const char *path)
{
    for (int i = 0; i < nprojects; i++) if (!strcmp(projects[i].path, path)) return &projects[i];
    return NULL;
}

static Project *project_by_id(int id)
{
    for (int i = 0; i < nprojects; i++) if (projects[i].id == id) return &projects[i];
    return NULL;
}

static Document *document_by_id(int id)
{
    for (int i = 0; i < ndocuments; i++) if (documents[i].id == id) return &documents[i];
    return NULL;
}

static Document *document_by_name(int proj, const char *name)
{
    for (int i = 0; i < ndocuments; i++)
        if (documents[i].proj == proj && !strcmp(documents[i].name, name)) return &documents[i];
    return NULL;
}

static Project *add_project(int id, const char *path)
{
    projects = realloc(projects, (nprojects + 1) * sizeof *projects);
    Project *p = memset(&projects[nprojects++], 0, sizeof *projects);
    p->id = id;
    snprintf(p->path, sizeof p->path, "%s", path);
    return p;
}

static Document *add_document(int id, int proj, const char *name)
{
    documents = realloc(documents, (ndocuments + 1) * sizeof *documents);
    Document *d = memset(&documents[ndocuments++], 0, sizeof *documents);
    d->id = id;
    d->proj = proj;
    d->user = -1;
    snprintf(d->name, sizeof d->name, "%s", name);
    return d;
}

static void server_path(const Document *d, char *out)
{
    const Project *p = project_by_id(d->proj);
    snprintf(out, MAXPATH, "%s%s%s/%s", docs_dir, *p->path ? "/" : "", p->path, d->name);
}

static void save(void)
{
    char tmp[MAXPATH];
    snprintf(tmp, sizeof tmp, "%s.%d", db_path, (int)getpid());
    FILE *f = fopen(tmp, "w");
    if (!f) return;
    for (int i = 0; i < nprojects; i++) fprintf(f, "P\t%d\t%s\n", projects[i].id, projects[i].path);
    for (int i = 0; i < ndocuments; i++)
        fprintf(f, "D\t%d\t%d\t%lld\t%s\t%s\n", documents[i].id, documents[i].proj, documents[i].user, documents[i].name, documents[i].local);
    for (int i = 0; i < napplications; i++) fprintf(f, "A\t%d\t%s\n", applications[i].id, applications[i].name);
    fclose(f);
    rename(tmp, db_path);
}

static void scan(const char *path)
{
    char dir[MAXPATH];
    snprintf(dir, sizeof dir, "%s%s%s", docs_dir, *path ? "/" : "", path);
    Project *p = project_by_path(path);
    if (!p) p = add_project(next_id(), path);
    p->seen = 1;
    int proj = p->id;
    DIR *d = opendir(dir);
    if (!d) return;
    struct dirent *e;
    while ((e = readdir(d))) {
        if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, "..")) continue;
        char full[MAXPATH], child[MAXPATH];
        struct stat st;
        snprintf(full, sizeof full, "%s/%s", dir, e->d_name);
        if (stat(full, &st)) continue;
        if (S_ISDIR(st.st_mode)) {
            snprintf(child, sizeof child, "%s%s%s", path, *path ? "/" : "", e->d_name);
            scan(child);
        } else {
            Document *doc = document_by_name(proj, e->d_name);
            if (!doc) doc = add_document(next_id(), proj, e->d_name);
            doc->seen = 1;
        }
    }
    closedir(d);
}

/* Reads the kept ids, then matches them with the folders and files there are now. */
static void load(void)
{
    folders();
    nprojects = ndocuments = napplications = 0;
    FILE *f = fopen(db_path, "r");
    char line[2 * MAXPATH + 300];
    while (f && fgets(line, sizeof line, f)) {
        line[strcspn(line, "\n")] = 0;
        char *rest = line, *kind = strsep(&rest, "\t");
        if (!rest) continue;
        if (!strcmp(kind, "P")) {
            int id = atoi(strsep(&rest, "\t"));
            add_project(id, rest ? rest : "");
        } else if (!strcmp(kind, "D")) {
            int id = atoi(strsep(&rest, "\t")), proj = atoi(strsep(&rest, "\t"));
            long long user = atoll(strsep(&rest, "\t"));
            char *name = strsep(&rest, "\t");
            Document *d = add_document(id, proj, name ? name : "");
            d->user = user;
            snprintf(d->local, sizeof d->local, "%s", rest ? rest : "");
        } else if (!strcmp(kind, "A")) {
            applications = realloc(applications, (napplications + 1) * sizeof *applications);
            applications[napplications].id = atoi(strsep(&rest, "\t"));
            snprintf(applications[napplications++].name, 64, "%s", rest ? rest : "");
        }
    }
    if (f) fclose(f);
    int kept = nprojects + ndocuments;
    scan("");
    int scanned = nprojects + ndocuments, np = 0, nd = 0;
    for (int i = 0; i < nprojects; i++) if (projects[i].seen) projects[np++] = projects[i];
    nprojects = np;
    for (int i = 0; i < ndocuments; i++) if (documents[i].seen && project_by_id(documents[i].proj)) documents[nd++] = documents[i];
    ndocuments = nd;
    if (scanned != kept || nprojects + ndocuments != scanned) save();
}

static Project *find_project(int id)
{
    Project *p = project_by_id(id);
    if (!p) fail(2, "Project not found.", NULL);
    return p;
}

static Document *find_document(int proj, int id)
{
    Document *d = document_by_id(id);
    if (!d || (proj > 0 && d->proj != proj)) { fail(1, "Document not found.", NULL); return NULL; }
    return d;
}

static Project *project_of_folder(const wchar16 *folder16)
{
    char *folder = to_utf8(folder16);
    normalize(folder);
    Project *p = project_by_path(folder);
    if (!p) fail(2, "Project not found.", folder);
    free(folder);
    return p;
}

/* ---------- URIs ---------- */

static void make_uri(const Ref *r, char *out, int encode_spaces)
{
    const Project *p = project_by_id(r->proj);
    const Document *d = r->doc ? document_by_id(r->doc) : NULL;
    const char *ds = strrchr(ds_dir, '/') + 1;
    char uri[MAXPATH * 2];
    snprintf(uri, sizeof uri, "pw://localhost:%s/Documents/%s%s%s", ds, p ? p->path : "",
             p && *p->path ? "/" : "", d ? d->name : "");
    char *o = out;
    for (const char *c = uri; *c && o - out < MAXPATH - 8; c++) {
        if (*c == ' ' && encode_spaces) o += sprintf(o, "&space;");
        else *o++ = *c;
    }
    *o = 0;
}

/* pw://<server>:<datasource>/Documents/<folder path>[/<name>]: a document, or else a project. */
static int parse_uri(const char *uri, Ref *out)
{
    char path[MAXPATH];
    snprintf(path, sizeof path, "%s", uri);
    normalize(path);
    char *docs = strncmp(path, "pw:/", 4) ? NULL : strchr(path + 4, '/');
    if (!docs || strncmp(docs, "/Documents", 10) || (docs[10] && docs[10] != '/')) {
        fail(6, "Invalid ProjectWise URI.", uri);
        return 0;
    }
    char *rel = docs[10] ? docs + 11 : docs + 10;
    Project *p = project_by_path(rel);
    if (p) { out->proj = p->id; out->doc = 0; return 1; }
    char *slash = strrchr(rel, '/'), *name = slash ? slash + 1 : rel;
    if (slash) *slash = 0;
    p = project_by_path(slash ? rel : "");
    Document *d = p ? document_by_name(p->id, name) : NULL;
    if (!d) { fail(1, "Document not found.", uri); return 0; }
    out->proj = p->id;
    out->doc = d->id;
    return 1;
}

/* ---------- check-out ---------- */

static long long me(void) { return (long long)getuid(); }

static int checked_out_to_me(const Document *d, int report)
{
    if (d->user == me()) return 1;
    if (report) fail(4, d->user < 0 ? "Document is not checked out." : "Document is checked out to another user.", d->name);
    return 0;
}

/* Copies the document into the working directory; a check-out of the current user's is kept as it is. */
static int copy_out(Document *d, const char *dir, int check_out, char *local)
{
    if (d->user >= 0 && d->user != me()) { fail(4, "Document is checked out to another user.", d->name); return 0; }
    if (d->user == me() && access(d->local, F_OK) == 0) { strcpy(local, d->local); return 1; }
    const Project *p = project_by_id(d->proj);
    char server[MAXPATH];
    snprintf(local, MAXPATH, "%s%s%s/%s", dir && *dir ? dir : work_dir, *p->path ? "/" : "", p->path, d->name);
    server_path(d, server);
    if (!copy_file(server, local)) { fail(5, "Failed to copy the document to the working directory.", local); return 0; }
    if (check_out) { d->user = me(); snprintf(d->local, sizeof d->local, "%s", local); save(); }
    return 1;
}

static int copy_back(Document *d, int keep_checked_out)
{
    char server[MAXPATH];
    if (!checked_out_to_me(d, 1)) return 0;
    server_path(d, server);
    if (!copy_file(d->local, server)) { fail(5, "Failed to copy the local document to the server.", d->local); return 0; }
    if (!keep_checked_out) { d->user = -1; d->local[0] = 0; }
    save();
    return 1;
}

static int free_document(Document *d)
{
    if (d->user < 0) return 1;
    if (!checked_out_to_me(d, 1)) return 0;
    d->user = -1;
    d->local[0] = 0;
    save();
    return 1;
}

/* Writes the text into a StringBuilder's buffer of size characters (256 where the call gives none). */
static int set_builder(wchar16 *builder, int size, const char *text)
{
    wchar16 *text16 = new_utf16(text);
    int n = 0, ok;
    while (text16[n]) n++;
    ok = n < size;
    if (ok && builder) memcpy(builder, text16, (n + 1) * sizeof(wchar16));
    else if (!ok) fail(8, "The text does not fit in the buffer.", text);
    free(text16);
    return ok;
}

/* ---------- documents ---------- */

static Document *create_document(Project *p, const char *source, const char *name, int overwrite)
{
    Document *d = document_by_name(p->id, name);
    if (d && !overwrite) { fail(3, "A document of that name already exists.", name); return NULL; }
    if (!*name || strchr(name, '/')) { fail(5, "Invalid document name.", name); return NULL; }
    char server[MAXPATH];
    snprintf(server, sizeof server, "%s%s%s/%s", docs_dir, *p->path ? "/" : "", p->path, name);
    if (!copy_file(source, server)) { fail(5, "Failed to copy the file to the datasource.", source); return NULL; }
    if (!d) d = add_document(next_id(), p->id, name);
    save();
    return d;
}

/* ---------- the console dialogs ---------- */

static int ask(const char *question, char *answer)
{
    fprintf(stderr, "%s: ", question);
    fflush(stderr);
    if (!fgets(answer, MAXPATH, stdin)) return 0;
    answer[strcspn(answer, "\r\n")] = 0;
    return *answer != 0;
}

/* Asks for up to max URIs, one a line, until an empty line; an unknown one is asked again. */
static int ask_documents(const char *question, Ref **refs, int max)
{
    char line[MAXPATH];
    int n = 0;
    *refs = NULL;
    while (n < max && ask(question, line)) {
        Ref r;
        if (!parse_uri(line, &r) || !r.doc) { fprintf(stderr, "Not a document: %s\n", line); continue; }
        *refs = realloc(*refs, (n + 1) * sizeof **refs);
        (*refs)[n++] = r;
        question = "Another document URI (empty line to finish)";
    }
    return n;
}

/* Asks for the folder of a new document, or its folder and name (a last part with an extension). */
static int create_with_dialog(const char *source, Document **created)
{
    char answer[MAXPATH];
    while (ask("Folder of the new document (A/B), or its folder and name (A/B/name.ext)", answer)) {
        normalize(answer);
        const char *base = strrchr(source, '/') ? strrchr(source, '/') + 1 : source;
        char *slash = strrchr(answer, '/'), *last = slash ? slash + 1 : answer;
        char name[256];
        snprintf(name, sizeof name, "%s", base);
        if (strchr(last, '.')) {
            snprintf(name, sizeof name, "%s", last);
            *(slash ? slash : answer) = 0;
        }
        Project *p = project_by_path(answer);
        if (!p) { fprintf(stderr, "No such folder: %s\n", answer); continue; }
        if (document_by_name(p->id, name)) { fprintf(stderr, "A document named %s already exists there.\n", name); continue; }
        *created = create_document(p, source, name, 0);
        return *created ? DIALOG_SUCCESS : DIALOG_ABORT;
    }
    return DIALOG_CANCEL;
}

/* A string array of the URIs of documents or projects. */
static wchar16 **uri_strings(const Ref *refs, int count, int encode_spaces)
{
    wchar16 **texts = new_array(count, sizeof(wchar16 *));
    for (int i = 0; i < count; i++) {
        char uri[MAXPATH];
        make_uri(&refs[i], uri, encode_spaces);
        texts[i] = new_utf16(uri);
    }
    return texts;
}

/* ---------- exports: session ---------- */

EXPORT int IdOk(void) { return DIALOG_SUCCESS; }
EXPORT int IdCancel(void) { return DIALOG_CANCEL; }
EXPORT int IdAbort(void) { return DIALOG_ABORT; }

EXPORT int PWInitialize(uint32_t module) { (void)module; load(); return 1; }
EXPORT int PWLoginDlg(void) { return 1; }
EXPORT int PWSetIntegratedAppClassName(const wchar16 *name) { (void)name; return 1; }
EXPORT long long PWGetCurrentUserId(void) { return me(); }

EXPORT intptr_t PWGetLastErrorId(void) { return error_id; }
EXPORT wchar16 *PWGetLastErrorMessage(void) { return error_message; }
EXPORT wchar16 *PWGetLastErrorDetail(void) { return error_detail; }

EXPORT int PWGetWorkingDirectory(wchar16 *builder, int length)
{
    folders();
    return set_builder(builder, length, work_dir);
}

/* ---------- exports: find ---------- */

EXPORT int PWGetProjectIdByNamePath(const wchar16 *folder)
{
    load();
    Project *p = project_of_folder(folder);
    return p ? p->id : -1;
}

EXPORT int PWTryGetProjectIdByNamePath(const wchar16 *folder, int *id)
{
    int found = PWGetProjectIdByNamePath(folder);
    if (found < 0) return 0;
    *id = found;
    return 1;
}

EXPORT int PWGetDocumentIdByName(int proj, const wchar16 *name16)
{
    load();
    char *name = to_utf8(name16);
    Document *d = document_by_name(proj, name);
    if (!d) fail(1, "Document not found.", name);
    free(name);
    return d ? d->id : -1;
}

EXPORT int PWDocumentExistsByName(int proj, const wchar16 *name16)
{
    load();
    char *name = to_utf8(name16);
    int found = document_by_name(proj, name) != NULL;
    free(name);
    return found;
}

/* A document's name is its file name here. */
EXPORT int PWDocumentExistsByFileName(int proj, const wchar16 *name) { return PWDocumentExistsByName(proj, name); }

EXPORT wchar16 *PWDocumentFileName(int *proj, int *doc)
{
    load();
    Document *d = find_document(*proj, *doc);
    return d ? result(d->name) : NULL;
}

EXPORT wchar16 *PWDocumentFileName2(int *proj, int *doc, int app) { (void)app; return PWDocumentFileName(proj, doc); }

/* Lists a project's documents for PWDocumentIDFromIndex; returns how many there are. */
EXPORT int PWSelectDocuments(int proj)
{
    load();
    int n = 0;
    for (int i = 0; i < ndocuments; i++) n += documents[i].proj == proj;
    selected_project = proj;
    return n;
}

static Document *document_at(int proj, int index)
{
    for (int i = 0; i < ndocuments; i++)
        if (documents[i].proj == proj && index-- == 0) return &documents[i];
    fail(1, "No document at that index.", NULL);
    return NULL;
}

EXPORT wchar16 *PWDocumentFileNameAtIndex(int proj, int index)
{
    load();
    Document *d = document_at(proj, index);
    return d ? result(d->name) : NULL;
}

EXPORT int PWDocumentIDFromIndex(int index)
{
    load();
    Document *d = document_at(selected_project, index);
    return d ? d->id : -1;
}

EXPORT wchar16 *PWProjectNameAtIndex(int proj)
{
    load();
    Project *p = find_project(proj);
    if (!p) return NULL;
    char *slash = strrchr(p->path, '/');
    return result(slash ? slash + 1 : *p->path ? p->path : "Documents");
}

EXPORT int PWGetProjectPath(int proj, wchar16 *buffer, int size)
{
    load();
    Project *p = find_project(proj);
    if (!p || !buffer || size <= 0) return 0;
    put_utf16(buffer, size, p->path);
    return 1;
}

/* ---------- exports: make documents ---------- */

EXPORT int PWCreateInput(int *doc, int proj, const wchar16 *source16, const wchar16 *name16, const wchar16 *desc)
{
    (void)desc;
    load();
    Project *p = find_project(proj);
    char *source = to_utf8(source16), *name = to_utf8(name16);
    Document *d = p ? create_document(p, source, name, 0) : NULL;
    if (d) *doc = d->id;
    free(source);
    free(name);
    return d != NULL;
}

EXPORT int PWCreateDocument(const wchar16 *file16, const wchar16 *folder, const wchar16 *name16, int *proj, int *doc)
{
    load();
    Project *p = project_of_folder(folder);
    char *file = to_utf8(file16), *name = to_utf8(name16);
    Document *d = p ? create_document(p, file, name, 1) : NULL;
    if (d) { *proj = p->id; *doc = d->id; }
    free(file);
    free(name);
    return d != NULL;
}

EXPORT int PWCopyDocument(int srcProj, int srcDoc, int targetProj, const wchar16 *name16)
{
    load();
    Document *src = find_document(srcProj, srcDoc);
    Project *target = find_project(targetProj);
    if (!src || !target) return -1;
    char server[MAXPATH], *name = to_utf8(name16);
    server_path(src, server);
    Document *d = create_document(target, server, name, 0);
    free(name);
    return d ? d->id : -1;
}

/* Renames a document: the name and the file name are one here. The description is not kept. */
EXPORT int PWModifyDocument(int proj, int doc, const wchar16 *newFileName, const wchar16 *newName, const wchar16 *newDesc)
{
    (void)newDesc;
    load();
    Document *d = find_document(proj, doc);
    const wchar16 *rename16 = newFileName ? newFileName : newName;
    if (!d || !rename16) return d != NULL;
    char *name = to_utf8(rename16), from[MAXPATH], to[MAXPATH];
    int ok = *name && !strchr(name, '/') && !document_by_name(d->proj, name);
    if (ok) {
        server_path(d, from);
        snprintf(d->name, sizeof d->name, "%s", name);
        server_path(d, to);
        ok = rename(from, to) == 0;
        save();
    }
    if (!ok) fail(3, "Failed to rename the document.", name);
    free(name);
    return ok;
}

/* Application ids: 0 until PWCreateApplication makes one of that name. */
static int application_id(const char *name)
{
    load();
    for (int i = 0; i < napplications; i++) if (!strcmp(applications[i].name, name)) return applications[i].id;
    return 0;
}

EXPORT int PWCreateApplication(int *id, const wchar16 *name16)
{
    char *name = to_utf8(name16);
    *id = application_id(name);
    if (!*id) {
        applications = realloc(applications, (napplications + 1) * sizeof *applications);
        applications[napplications].id = *id = next_id();
        snprintf(applications[napplications++].name, 64, "%s", name);
        save();
    }
    free(name);
    return 1;
}

EXPORT int PWGetApplicationIdForBRPEFiles(void) { return application_id("xml"); }
EXPORT int PWGetApplicationIdForIBNTFiles(void) { return application_id("ibnt"); }
EXPORT int PWGetApplicationIdForEBNTFiles(void) { return application_id("ebnt"); }
EXPORT int PWGetApplicationIdForDECKFiles(void) { return application_id("deck"); }
EXPORT int PWGetApplicationIdForDeedFiles(void) { return application_id("out"); }
EXPORT int PWGetApplicationIdForNOTEFiles(void) { return application_id("inp"); }

/* ---------- exports: check out, copy out, check in, free, refresh, open ---------- */

static int copy_out_to(wchar16 *builder, int size, int proj, int doc, const char *dir, int check_out)
{
    load();
    Document *d = find_document(proj, doc);
    char local[MAXPATH];
    return d && copy_out(d, dir, check_out, local) && set_builder(builder, size, local);
}

EXPORT int PWDocumentCheckOut(wchar16 *local, int proj, int doc) { return copy_out_to(local, 256, proj, doc, NULL, 1); }
EXPORT int PWDocumentCopyOut(wchar16 *local, int proj, int doc) { return copy_out_to(local, 256, proj, doc, NULL, 0); }
EXPORT int PWOpenDocument(int proj, int doc) { return copy_out_to(NULL, MAXPATH, proj, doc, NULL, 1); }

EXPORT int PWIsDocCheckedOut(int proj, int doc)
{
    load();
    Document *d = find_document(proj, doc);
    return d && d->user >= 0;
}

EXPORT int PWIsDocCheckedOutToMe(int *isToMe, int proj, int doc)
{
    load();
    Document *d = find_document(proj, doc);
    if (!d) return 0;
    *isToMe = checked_out_to_me(d, 0);
    return 1;
}

EXPORT int PWDocumentCheckIn(int proj, int doc)
{
    load();
    Document *d = find_document(proj, doc);
    return d && copy_back(d, 0);
}

EXPORT int PWRefreshDocumentServerCopy(int proj, int doc)
{
    load();
    Document *d = find_document(proj, doc);
    return d && copy_back(d, 1);
}

EXPORT int PWFreeDocument(int proj, int doc)
{
    load();
    Document *d = find_document(proj, doc);
    return d && free_document(d);
}

EXPORT int PWFreeDocuments(Ref *items, int count)
{
    int ok = 1;
    for (int i = 0; i < count; i++) ok &= PWFreeDocument(items[i].proj, items[i].doc);
    return ok;
}

/* ---------- exports: document items, GUIDs, monikers and string arrays ---------- */

static Ref *new_ref(int proj, int doc)
{
    Ref *r = malloc(sizeof *r);
    r->proj = proj;
    r->doc = doc;
    return r;
}

EXPORT void PWAllocateAADOC_Item(int doc, int proj, void **item) { *item = new_ref(proj, doc); }
EXPORT void PWFreeAADOC_Item(void *item) { free(item); }
EXPORT int PWGetDocumentIdFromAADOC_Item(Ref *item) { return item ? item->doc : -1; }
EXPORT int PWGetProjectIdFromAADOC_Item(Ref *item) { return item ? item->proj : -1; }
EXPORT int PWAccessArrayDocumentId(Ref *items, int index) { return items ? items[index].doc : -1; }
EXPORT int PWAccessArrayProjectId(Ref *items, int index) { return items ? items[index].proj : -1; }

EXPORT int PWAccessArrayAADOC_ITEM(Ref *items, int index, void **item)
{
    if (!items || index < 0) return 0;
    *item = &items[index];
    return 1;
}

EXPORT int PWGUIDGetDocumentGUIDByIds(int doc, int proj, void **guid)
{
    load();
    if (!find_document(proj, doc)) return 0;
    *guid = new_ref(proj, doc);
    return 1;
}

EXPORT void PWGUIDFreeGUID(void *guid) { free(guid); }

EXPORT int PWGetDocumentIdsByGUID(Ref *guid, int *doc, int *proj)
{
    if (!guid || !guid->doc) { fail(1, "Not a document GUID.", NULL); return 0; }
    *doc = guid->doc;
    *proj = guid->proj;
    return 1;
}

EXPORT int PWGetProjectIdByGUID(Ref *guid, int *proj)
{
    if (!guid) return 0;
    *proj = guid->proj;
    return 1;
}

EXPORT int PWGUIDGetDocumentGuidFromMoniker(Ref *moniker, void **guid)
{
    if (!moniker || !moniker->doc) { fail(1, "Not a document moniker.", NULL); return 0; }
    *guid = new_ref(moniker->proj, moniker->doc);
    return 1;
}

EXPORT int PWGetProjectGUIDFromMoniker(Ref *moniker, void **guid)
{
    if (!moniker) return 0;
    *guid = new_ref(moniker->proj, 0);
    return 1;
}

EXPORT int PWGUIDDocumentCheckOut(Ref *guid, const wchar16 *dir16, wchar16 *local, int length)
{
    if (!guid) return 0;
    char *dir = dir16 ? to_utf8(dir16) : NULL;
    int ok = copy_out_to(local, length, guid->proj, guid->doc, dir, 1);
    free(dir);
    return ok;
}

EXPORT int PWGUIDFreeDocument(Ref *guid, long long user)
{
    load();
    Document *d = guid ? find_document(guid->proj, guid->doc) : NULL;
    if (!d) return 0;
    if (d->user >= 0 && d->user != user) { fail(4, "Document is checked out to another user.", d->name); return 0; }
    return free_document(d);
}

EXPORT int PWStringsToMonikers(wchar16 **strings, int count, void **monikers)
{
    load();
    Ref *array = new_array(count, sizeof(Ref));
    for (int i = 0; i < count; i++) {
        char *uri = to_utf8(strings[i]);
        int ok = parse_uri(uri, &array[i]);
        free(uri);
        if (!ok) { free_array(array); return 0; }
    }
    *monikers = array;
    return 1;
}

EXPORT int PWAccessArrayMoniker(Ref *monikers, int index, void **moniker)
{
    if (index < 0 || index >= array_count(monikers)) { fail(7, "Index out of range.", NULL); return 0; }
    *moniker = &monikers[index];
    return 1;
}

EXPORT int PWGetDocumentMonikers(Ref *items, int count, void **monikers)
{
    load();
    Ref *array = new_array(count, sizeof(Ref));
    for (int i = 0; i < count; i++) {
        if (!find_document(items[i].proj, items[i].doc)) { free_array(array); return 0; }
        array[i] = items[i];
    }
    *monikers = array;
    return 1;
}

EXPORT int PWGetDocumentMoniker(Ref *item, void **moniker) { return item && PWGetDocumentMonikers(item, 1, moniker); }

EXPORT int PWMonikerToString(Ref *moniker, void **text)
{
    char uri[MAXPATH];
    if (!moniker) return 0;
    load();
    make_uri(moniker, uri, 1);
    *text = new_utf16(uri);
    return 1;
}

EXPORT void PWFreeString(void *text) { free(text); }

EXPORT int PWMonikersToStrings(void **monikers, int count, void **strings)
{
    Ref *array = monikers ? *monikers : NULL;
    if (!array) return 0;
    load();
    *strings = uri_strings(array, count, 1);
    return 1;
}

EXPORT int PWAccessArrayString(wchar16 **strings, int index, void **text)
{
    if (index < 0 || index >= array_count(strings)) { fail(7, "Index out of range.", NULL); return 0; }
    *text = strings[index];
    return 1;
}

EXPORT int PWFreeArrayStrings(wchar16 **strings)
{
    for (int i = 0; i < array_count(strings); i++) free(strings[i]);
    free_array(strings);
    return 1;
}

/* ---------- exports: dialogs ---------- */

EXPORT int PWSelectDocumentDlg(void *wnd, int proj, int *doc, int *projResult)
{
    (void)wnd;
    (void)proj;
    load();
    Ref *refs;
    if (!ask_documents("Document URI", &refs, 1)) return 0;
    *doc = refs[0].doc;
    *projResult = refs[0].proj;
    free(refs);
    return 1;
}

EXPORT int PWSelectDocumentsDlg(void *wnd, int proj, int *count, void **items)
{
    (void)wnd;
    (void)proj;
    load();
    Ref *refs;
    *count = ask_documents("Document URI", &refs, 1 << 20);
    if (!*count) return DIALOG_CANCEL;
    *items = refs;
    return DIALOG_SUCCESS;
}

EXPORT int PWSelectDocumentsDialog(int *count, void **strings)
{
    load();
    Ref *refs;
    *count = ask_documents("Document URI", &refs, 1 << 20);
    if (!*count) return 0;
    *strings = uri_strings(refs, *count, 0);
    free(refs);
    return 1;
}

EXPORT int PWSelectProjectID(int proj)
{
    (void)proj;
    load();
    char answer[MAXPATH];
    while (ask("Project folder (A/B)", answer)) {
        normalize(answer);
        Project *p = project_by_path(answer);
        if (p) return p->id;
        fprintf(stderr, "No such folder: %s\n", answer);
    }
    return 0;
}

/* Creates a document from the local file named in the builder, which then holds the document's name where it fits. */
EXPORT int PWCreateDocumentWithDialogV2(wchar16 *file, int length, int *proj, int *doc)
{
    load();
    char *source = to_utf8(file);
    Document *d = NULL;
    int code = create_with_dialog(source, &d);
    if (d) { *proj = d->proj; *doc = d->id; set_builder(file, length, d->name); }
    free(source);
    return code;
}

/* Saves the local file as a new document; the file name handed back replaces (and frees) the one given. */
EXPORT int PWSaveAsDocumentWithDialog(void **file, int *proj, int *doc)
{
    load();
    char *source = to_utf8(*file);
    Document *d = NULL;
    int code = create_with_dialog(source, &d);
    if (d) { *proj = d->proj; *doc = d->id; free(*file); *file = new_utf16(d->name); }
    free(source);
    return code;
}
