/*
 * Stand-in for ZKTeco's PullSDK (plcommpro.dll) and an InBio door controller, for running the driver under Mono.
 * It is not the SDK: it holds only the calls that ZKInBioConnector makes, and the controller is a folder of text files,
 * $PLCOMMPRO_DEVICES/<ipaddress>/, where each table (user, userauthorize, templatev10, transaction, ...) is the file of its
 * name, a record a line as Field=Value pairs separated by tabs; "params" holds the device parameters, "control" the doors
 * opened and restarts, and "rtlog" the pending real-time events (Time,Pin,CardNo,DoorID,EventType,InOutState,VerifyType).
 * ZKInBioConnector.dll.config (a Mono dllmap) puts this library in place of plcommpro.dll.
 */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef struct { char dir[2048]; } device_t;
typedef struct { int n; char **key, **value; } record_t;
typedef struct { int n; record_t *rows; } table_t;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* The fields of each table in the controller's order, for a GetDeviceData that asks for all of them. */
static const char *known_fields[][9] = {
    { "user", "CardNo", "Pin", "Password", "Group", "StartTime", "EndTime", "SuperAuthorize", NULL },
    { "userauthorize", "Pin", "AuthorizeTimezoneId", "AuthorizeDoorId", NULL },
    { "templatev10", "Size", "UID", "Pin", "FingerID", "Valid", "Template", "Resverd", "EndTag" },
    { "transaction", "Cardno", "Pin", "Verified", "DoorID", "EventType", "InOutState", "Time_second", NULL },
};

/* The fields that identify a record of a table; NULL for the record's first field. */
static const char *key_fields[][3] = {
    { "user", "Pin", NULL },
    { "userauthorize", "Pin", "AuthorizeDoorId" },
    { "templatev10", "Pin", "FingerID" },
    { "timezone", "TimezoneId", NULL },
    { "multimcard", "Index", NULL },
    { "inoutfun", "Index", NULL },
};

static void path_of(const device_t *d, const char *name, char *path)
{
    snprintf(path, 4096, "%s/%s", d->dir, name);
}

static const char *get(const record_t *r, const char *key)
{
    for (int i = 0; i < r->n; i++)
        if (strcmp(r->key[i], key) == 0)
            return r->value[i];
    return NULL;
}

static void set(record_t *r, const char *key, const char *value)
{
    for (int i = 0; i < r->n; i++)
        if (strcmp(r->key[i], key) == 0) {
            free(r->value[i]);
            r->value[i] = strdup(value);
            return;
        }
    r->key = realloc(r->key, (r->n + 1) * sizeof(char *));
    r->value = realloc(r->value, (r->n + 1) * sizeof(char *));
    r->key[r->n] = strdup(key);
    r->value[r->n] = strdup(value);
    r->n++;
}

/* Parses Field=Value pairs separated by sep into r; empty pairs are skipped. Returns -1 for a pair without '='. */
static int parse_pairs(const char *text, char sep, record_t *r)
{
    char *copy = strdup(text), *save = NULL, seps[2] = { sep, 0 };
    int rc = 0;
    for (char *pair = strtok_r(copy, seps, &save); pair; pair = strtok_r(NULL, seps, &save)) {
        char *eq = strchr(pair, '=');
        if (!eq) {
            rc = -1;
            break;
        }
        *eq = 0;
        set(r, pair, eq + 1);
    }
    free(copy);
    return rc;
}

/* Parses a filter's Field=Value conditions separated by tabs; anything else, such as "*", is no condition. */
static void parse_filter(const char *text, record_t *conditions)
{
    char *copy = strdup(text ? text : ""), *save = NULL;
    for (char *pair = strtok_r(copy, "\t", &save); pair; pair = strtok_r(NULL, "\t", &save))
        if (strchr(pair, '='))
            parse_pairs(pair, '\t', conditions);
    free(copy);
}

static void free_record(record_t *r)
{
    for (int i = 0; i < r->n; i++) {
        free(r->key[i]);
        free(r->value[i]);
    }
    free(r->key);
    free(r->value);
    r->n = 0;
    r->key = r->value = NULL;
}

static void free_table(table_t *t)
{
    for (int i = 0; i < t->n; i++)
        free_record(&t->rows[i]);
    free(t->rows);
}

/* Reads the lines of a file; NULL when it does not exist. */
static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    fseek(f, 0, SEEK_SET);
    char *text = calloc(size + 1, 1);
    if (fread(text, 1, size, f) != (size_t)size)
        text[0] = 0;
    fclose(f);
    return text;
}

/* Adds an empty record to a table and returns it. */
static record_t *append(table_t *t)
{
    t->rows = realloc(t->rows, (t->n + 1) * sizeof(record_t));
    t->rows[t->n] = (record_t){ 0 };
    return &t->rows[t->n++];
}

/* Parses records separated by line breaks, each of Field=Value pairs separated by tabs; empty records are skipped.
 * Returns -1 when a pair has no '='. */
static int parse_records(const char *text, table_t *t)
{
    char *copy = strdup(text ? text : ""), *save_ptr = NULL;
    int rc = 0;
    t->n = 0;
    t->rows = NULL;
    for (char *line = strtok_r(copy, "\r\n", &save_ptr); line; line = strtok_r(NULL, "\r\n", &save_ptr)) {
        record_t *r = append(t);
        if (parse_pairs(line, '\t', r) < 0)
            rc = -1;
        if (r->n == 0)
            t->n--;
    }
    free(copy);
    return rc;
}

static void load(const device_t *d, const char *name, table_t *t)
{
    char path[4096];
    path_of(d, name, path);
    char *text = read_file(path);
    parse_records(text, t);
    free(text);
}

static void save(const device_t *d, const char *name, const table_t *t)
{
    char path[4096];
    path_of(d, name, path);
    FILE *f = fopen(path, "w");
    if (!f)
        return;
    for (int i = 0; i < t->n; i++) {
        for (int j = 0; j < t->rows[i].n; j++)
            fprintf(f, "%s%s=%s", j ? "\t" : "", t->rows[i].key[j], t->rows[i].value[j]);
        fputc('\n', f);
    }
    fclose(f);
}

/* Whether a record holds every Field=Value condition of the filter; a field that it lacks reads as 0. */
static int matches(const record_t *r, const record_t *filter)
{
    for (int i = 0; i < filter->n; i++) {
        const char *v = get(r, filter->key[i]);
        if (strcmp(v ? v : "0", filter->value[i]) != 0)
            return 0;
    }
    return 1;
}

static int same_key(const char *table, const record_t *stored, const record_t *given)
{
    for (size_t t = 0; t < sizeof(key_fields) / sizeof(key_fields[0]); t++)
        if (strcmp(key_fields[t][0], table) == 0) {
            for (int k = 1; k < 3 && key_fields[t][k]; k++) {
                const char *a = get(stored, key_fields[t][k]), *b = get(given, key_fields[t][k]);
                if (strcmp(a ? a : "", b ? b : "") != 0)
                    return 0;
            }
            return 1;
        }
    const char *a = get(stored, given->key[0]);
    return a && strcmp(a, given->value[0]) == 0;
}

void *Connect(const char *parameters)
{
    const char *root = getenv("PLCOMMPRO_DEVICES"), *ip = strstr(parameters ? parameters : "", "ipaddress=");
    struct stat st;
    if (!root || !ip)
        return NULL;
    ip += strlen("ipaddress=");
    device_t *d = calloc(1, sizeof(device_t));
    snprintf(d->dir, sizeof(d->dir), "%s/%.*s", root, (int)strcspn(ip, ","), ip);
    if (stat(d->dir, &st) != 0 || !S_ISDIR(st.st_mode)) {
        free(d);
        return NULL;
    }
    return d;
}

void Disconnect(void *h)
{
    free(h);
}

int SetDeviceData(void *h, const char *tablename, const char *data, const char *options)
{
    if (!h)
        return -1;
    pthread_mutex_lock(&lock);
    table_t t, given;
    int rc = parse_records(data, &given) < 0 ? -2 : 0;
    if (rc == 0) {
        load(h, tablename, &t);
        for (int i = 0; i < given.n; i++) {
            record_t *r = NULL;
            for (int j = 0; j < t.n && !r; j++)
                if (same_key(tablename, &t.rows[j], &given.rows[i]))
                    r = &t.rows[j];
            if (!r)
                r = append(&t);
            for (int k = 0; k < given.rows[i].n; k++)
                set(r, given.rows[i].key[k], given.rows[i].value[k]);
            if (strcmp(tablename, "templatev10") == 0) {
                char number[32];
                if (!get(&given.rows[i], "Size")) {
                    const char *template = get(r, "Template");
                    snprintf(number, sizeof(number), "%zu", template ? strlen(template) : 0);
                    set(r, "Size", number);
                }
                if (!get(r, "UID")) {
                    int uid = 0;
                    for (int j = 0; j < t.n; j++) {
                        const char *v = get(&t.rows[j], "UID");
                        if (v && atoi(v) > uid)
                            uid = atoi(v);
                    }
                    snprintf(number, sizeof(number), "%d", uid + 1);
                    set(r, "UID", number);
                }
            }
        }
        save(h, tablename, &t);
        free_table(&t);
    }
    free_table(&given);
    pthread_mutex_unlock(&lock);
    return rc;
}

int GetDeviceData(void *h, char *buffer, int buffersize, const char *tablename, const char *filename, const char *filter, const char *options)
{
    if (!h)
        return -1;
    pthread_mutex_lock(&lock);
    table_t t;
    record_t fields = { 0 }, conditions = { 0 };
    load(h, tablename, &t);
    parse_filter(filter, &conditions);

    /* The fields asked for, kept as the keys of a record; "" asks for all of the table's. */
    char *copy = strdup(filename ? filename : ""), *save_ptr = NULL;
    for (char *name = strtok_r(copy, "\t", &save_ptr); name; name = strtok_r(NULL, "\t", &save_ptr))
        set(&fields, name, "");
    free(copy);
    if (fields.n == 0) {
        for (size_t k = 0; k < sizeof(known_fields) / sizeof(known_fields[0]); k++)
            if (strcmp(known_fields[k][0], tablename) == 0)
                for (int f = 1; f < 9 && known_fields[k][f]; f++)
                    set(&fields, known_fields[k][f], "");
        if (fields.n == 0)
            for (int i = 0; i < t.n; i++)
                for (int k = 0; k < t.rows[i].n; k++)
                    set(&fields, t.rows[i].key[k], "");
    }

    size_t used = 0, cap = 256;
    char *out = malloc(cap);
    int count = 0;
    for (int i = -1; i < t.n; i++) {
        if (i >= 0 && !matches(&t.rows[i], &conditions))
            continue;
        for (int k = 0; k < fields.n; k++) {
            const char *v = i < 0 ? fields.key[k] : get(&t.rows[i], fields.key[k]);
            size_t len = strlen(v ? v : "0") + 3;
            if (used + len + 1 > cap)
                out = realloc(out, cap = (used + len + 1) * 2);
            used += sprintf(out + used, "%s%s", k ? "," : "", v ? v : "0");
        }
        if (used + 3 > cap)
            out = realloc(out, cap = (used + 3) * 2);
        used += sprintf(out + used, "\r\n");
        if (i >= 0)
            count++;
    }
    if (used + 1 > (size_t)buffersize)
        count = -3;
    else
        memcpy(buffer, out, used + 1);
    free(out);
    free_record(&fields);
    free_record(&conditions);
    free_table(&t);
    pthread_mutex_unlock(&lock);
    return count;
}

int DeleteDeviceData(void *h, const char *tablename, const char *data, const char *options)
{
    if (!h)
        return -1;
    pthread_mutex_lock(&lock);
    table_t t;
    record_t conditions = { 0 };
    load(h, tablename, &t);
    parse_filter(data, &conditions);
    int kept = 0;
    for (int i = 0; i < t.n; i++)
        if (conditions.n > 0 && !matches(&t.rows[i], &conditions))
            t.rows[kept++] = t.rows[i];
        else
            free_record(&t.rows[i]);
    t.n = kept;
    save(h, tablename, &t);
    free_table(&t);
    free_record(&conditions);
    pthread_mutex_unlock(&lock);
    return 0;
}

int SetDeviceParam(void *h, const char *itemvalues)
{
    if (!h)
        return -1;
    pthread_mutex_lock(&lock);
    table_t t;
    record_t items = { 0 };
    int rc = parse_pairs(itemvalues ? itemvalues : "", ',', &items) < 0 ? -2 : 0;
    if (rc == 0) {
        load(h, "params", &t);
        for (int k = 0; k < items.n; k++) {
            record_t *r = NULL;
            for (int i = 0; i < t.n && !r; i++)
                if (get(&t.rows[i], items.key[k]))
                    r = &t.rows[i];
            if (!r)
                r = append(&t);
            set(r, items.key[k], items.value[k]);
        }
        save(h, "params", &t);
        free_table(&t);
    }
    free_record(&items);
    pthread_mutex_unlock(&lock);
    return rc;
}

int ControlDevice(void *h, int operationid, int param1, int param2, int param3, int param4, const char *options)
{
    if (!h)
        return -1;
    if (operationid != 1 && operationid != 3)
        return -2;
    pthread_mutex_lock(&lock);
    char path[4096];
    path_of(h, "control", path);
    FILE *f = fopen(path, "a");
    if (f) {
        fprintf(f, "%d,%d,%d,%d,%d\n", operationid, param1, param2, param3, param4);
        fclose(f);
    }
    pthread_mutex_unlock(&lock);
    return f ? 0 : -3;
}

int GetRTLog(void *h, char *buffer, int buffersize)
{
    if (!h)
        return -1;
    pthread_mutex_lock(&lock);
    char path[4096], *save_ptr = NULL;
    path_of(h, "rtlog", path);
    char *text = read_file(path);
    int count = 0, used = 0;
    if (text) {
        FILE *rest = NULL;
        for (char *line = strtok_r(text, "\r\n", &save_ptr); line; line = strtok_r(NULL, "\r\n", &save_ptr)) {
            int len = (int)strlen(line);
            if (!rest && used + len + 3 <= buffersize) {
                used += sprintf(buffer + used, "%s\r\n", line);
                count++;
                continue;
            }
            if (!rest && !(rest = fopen(path, "w")))
                break;
            fprintf(rest, "%s\n", line);
        }
        if (rest || (rest = fopen(path, "w")))
            fclose(rest);
        free(text);
    }
    if (buffersize > 0)
        buffer[used] = 0;
    pthread_mutex_unlock(&lock);
    return count;
}
