/* Stand-in for the VSS sound engine and audio device (NativeVSSFramework): no audio output, keeps the state the C# side and tests read back. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define EXPORT __attribute__((visibility("default")))
#define INVALID_BANK 0xFFFFFFFFu

typedef void (*LogFunc)(const char *tag, int level, const char *message);
typedef void *(*OpenFileFunc)(const char *filename, int openMode);
typedef void (*CloseFileFunc)(void *file);

typedef struct { uint32_t id; char *path; int loaded; } Bank;
typedef struct { uint64_t id, context; char *label, *templ; float pos[3], dir[3], vel[3]; int alive; } Actor;
typedef struct { uint64_t id, actor, context; char *guid; float pos[3]; } Playback;
typedef struct { uint64_t object; char *label; int kind; float number; char *text; } Variable;
typedef struct { uint64_t id, context; float pos[3], front[3], up[3], vel[3]; int alive; } Listener;
typedef struct { uint64_t contact; char *guid; uint64_t mask; } Exposed;
typedef struct { uint64_t id; char *guid; uint64_t actor; int state; double cursor, startedAt; } SyncRef;
typedef struct { int definition, type; char value[256]; } UserParam;

#define ARRAY(T, name) static T *name; static int name##Count, name##Cap;
ARRAY(Bank, banks) ARRAY(Actor, actors) ARRAY(Playback, playbacks) ARRAY(Variable, variables)
ARRAY(Listener, listeners) ARRAY(Exposed, exposed) ARRAY(SyncRef, syncRefs)
#define PUSH(name) (name##Count == name##Cap ? (name##Cap = name##Cap ? name##Cap * 2 : 16, \
    name = realloc(name, sizeof(*name) * name##Cap)) : 0, memset(&name[name##Count], 0, sizeof(*name)), &name[name##Count++])

static uint64_t nextId = 1;
static uint32_t nextBankId = 1;
static uint64_t contexts[64];
static int contextCount;
static int enabled = 1, initialized, suspended, soundWhileUnfocused, audioRecording;
static LogFunc logFunc;
static OpenFileFunc openFile;
static CloseFileFunc closeFile;
static void *fileFuncs[7], *tcpFuncs[8];

/* Definitions: 0 SetupBankPath, 1 PlatformProfile, 2 SpeedOfSoundMs, 3 DriverOutputBufferDurationMs,
   4 UpdateThreadPeriodMs, 5 MixingSampleRateHz, 6 Enabled, 7 AllowAudioRecording.
   Types: 0 String, 1 Float32, 2 Uint32, 3 Boolean. */
static UserParam userParams[] = {
    {0, 0, ""}, {1, 0, "Default"}, {2, 1, "343"}, {3, 2, "40"},
    {4, 2, "10"}, {5, 2, "48000"}, {6, 3, "True"}, {7, 3, "False"},
};
#define USER_PARAM_COUNT ((int)(sizeof(userParams) / sizeof(userParams[0])))

static char *dup(const char *s) { return s ? strdup(s) : NULL; }
static int same(const char *a, const char *b) { return a && b ? strcmp(a, b) == 0 : a == b; }
static void set3(float *v, float x, float y, float z) { v[0] = x; v[1] = y; v[2] = z; }
static double now(void) { struct timespec t; clock_gettime(CLOCK_MONOTONIC, &t); return t.tv_sec + t.tv_nsec / 1e9; }

static int hasContext(uint64_t id) { for (int i = 0; i < contextCount; i++) if (contexts[i] == id) return 1; return 0; }
static Actor *findActor(uint64_t id) { for (int i = 0; i < actorsCount; i++) if (actors[i].alive && actors[i].id == id) return &actors[i]; return NULL; }
static Listener *findListener(uint64_t id) { for (int i = 0; i < listenersCount; i++) if (listeners[i].alive && listeners[i].id == id) return &listeners[i]; return NULL; }
static SyncRef *findSyncRef(uint64_t id) { for (int i = 0; i < syncRefsCount; i++) if (syncRefs[i].id == id) return &syncRefs[i]; return NULL; }

static uint64_t newActor(uint64_t context, const char *templ, const char *label)
{
    if (!hasContext(context)) return UINT64_MAX;
    Actor *a = PUSH(actors);
    a->id = nextId++; a->context = context; a->templ = dup(templ); a->label = dup(label); a->alive = 1;
    return a->id;
}

static Variable *variable(const char *label, uint64_t object, int kind)
{
    if (!label) return NULL;
    Variable *v = NULL;
    for (int i = 0; i < variablesCount && !v; i++) if (variables[i].object == object && same(variables[i].label, label)) v = &variables[i];
    if (!v) { v = PUSH(variables); v->object = object; v->label = dup(label); }
    v->kind = kind;
    return v;
}

static int liveObject(uint64_t id) { return findActor(id) || hasContext(id); }

EXPORT void VoxSoundSystemFramework_Destruct(void *self) { (void)self; }
EXPORT void VoxSoundSystemFramework_Commit(void) { }
EXPORT uint8_t VoxSoundSystemFramework_RegisterLogCallbacks(LogFunc f) { logFunc = f; return 1; }

EXPORT uint8_t VoxSoundSystemFramework_RegisterFileSystemCallbacks(void *open, void *close, void *read, void *write, void *seek, void *tell, void *size)
{
    void *f[7] = {open, close, read, write, seek, tell, size};
    memcpy(fileFuncs, f, sizeof(f));
    openFile = (OpenFileFunc)open; closeFile = (CloseFileFunc)close;
    return 1;
}

EXPORT uint8_t VoxSoundSystemFramework_RegisterTcpSocketCallbacks(void *create, void *destroy, void *listen, void *accept, void *close, void *connected, void *read, void *write)
{
    void *f[8] = {create, destroy, listen, accept, close, connected, read, write};
    memcpy(tcpFuncs, f, sizeof(f));
    return 1;
}

EXPORT void VoxSoundSystemFramework_SetEnabled(uint8_t value) { enabled = value != 0; }
EXPORT void VoxSoundSystemFramework_Initialize(void) { initialized = 1; if (logFunc) logFunc("VSS", 1, "initialized (no audio device)"); }
EXPORT int VoxSoundSystemFramework_InitializeVss(void) { initialized = 1; return 0; }
EXPORT void VoxSoundSystemFramework_Shutdown(void) { initialized = 0; }
EXPORT void VoxSoundSystemFramework_SetAndroidJavaVM(void *vm) { (void)vm; }
EXPORT void VoxSoundSystemFramework_SetAndroidMainActivity(void *activity) { (void)activity; }

/* A bank is loaded when the registered file layer can open it (or when no file layer is registered). */
EXPORT uint32_t VoxSoundSystemFramework_LoadDataBank(const char *path)
{
    if (!path || !*path) return INVALID_BANK;
    for (int i = 0; i < banksCount; i++) if (banks[i].loaded && same(banks[i].path, path)) return banks[i].id;
    if (openFile) {
        void *file = openFile(path, 0);
        if (!file) return INVALID_BANK;
        if (closeFile) closeFile(file);
    }
    Bank *b = PUSH(banks);
    b->id = nextBankId++; b->path = dup(path); b->loaded = 1;
    return b->id;
}

EXPORT void VoxSoundSystemFramework_UnloadDataBank(uint32_t id) { for (int i = 0; i < banksCount; i++) if (banks[i].id == id) banks[i].loaded = 0; }

EXPORT int VoxSoundSystemFramework_CreateContext_private(uint64_t *outContext, uint64_t *outGlobalActor)
{
    if (contextCount == (int)(sizeof(contexts) / sizeof(contexts[0]))) return -1;
    uint64_t context = nextId++;
    contexts[contextCount++] = context;
    *outContext = context;
    *outGlobalActor = newActor(context, NULL, "GlobalActor");
    return 0;
}

EXPORT void VoxSoundSystemFramework_DestroyContext_private(uint64_t context)
{
    for (int i = 0; i < contextCount; i++) if (contexts[i] == context) contexts[i--] = contexts[--contextCount];
    for (int i = 0; i < actorsCount; i++) if (actors[i].context == context) actors[i].alive = 0;
    for (int i = 0; i < listenersCount; i++) if (listeners[i].context == context) listeners[i].alive = 0;
}

EXPORT uint64_t VoxSoundSystemFramework_StartAction(const char *guid, uint64_t actorId)
{
    Actor *a = findActor(actorId);
    if (!a || !guid || !enabled) return 0;
    Playback *p = PUSH(playbacks);
    p->id = nextId++; p->actor = actorId; p->context = a->context; p->guid = dup(guid);
    return p->id;
}

EXPORT uint64_t VoxSoundSystemFramework_StartAction0(const char *guid, float x, float y, float z, uint64_t context)
{
    if (!hasContext(context) || !guid || !enabled) return 0;
    Playback *p = PUSH(playbacks);
    p->id = nextId++; p->context = context; p->guid = dup(guid); set3(p->pos, x, y, z);
    return p->id;
}

EXPORT uint64_t VoxSoundSystemFramework_CreateActor(uint64_t context) { return newActor(context, NULL, NULL); }
EXPORT uint64_t VoxSoundSystemFramework_CreateActor0(const char *templ, uint64_t context) { return newActor(context, templ, NULL); }
EXPORT uint64_t VoxSoundSystemFramework_CreateActor1(uint64_t context, const char *label) { return newActor(context, NULL, label); }
EXPORT uint64_t VoxSoundSystemFramework_CreateActor2(const char *templ, uint64_t context, const char *label) { return newActor(context, templ, label); }
EXPORT void VoxSoundSystemFramework_DestroyActor(uint64_t id) { Actor *a = findActor(id); if (a) a->alive = 0; }
EXPORT void VoxSoundSystemFramework_SetActorPosition(uint64_t id, float x, float y, float z) { Actor *a = findActor(id); if (a) set3(a->pos, x, y, z); }
EXPORT void VoxSoundSystemFramework_SetActorDirection(uint64_t id, float x, float y, float z) { Actor *a = findActor(id); if (a) set3(a->dir, x, y, z); }
EXPORT void VoxSoundSystemFramework_SetActorVelocity(uint64_t id, float x, float y, float z) { Actor *a = findActor(id); if (a) set3(a->vel, x, y, z); }

EXPORT int VoxSoundSystemFramework_CreateListener_private(uint64_t *outListener, uint64_t context)
{
    if (!hasContext(context)) return -1;
    Listener *l = PUSH(listeners);
    l->id = nextId++; l->context = context; l->alive = 1;
    *outListener = l->id;
    return 0;
}

EXPORT void VoxSoundSystemFramework_DestroyListener_private(uint64_t id) { Listener *l = findListener(id); if (l) l->alive = 0; }
EXPORT void VoxSoundSystemFramework_SetListenerPosition(uint64_t id, float x, float y, float z) { Listener *l = findListener(id); if (l) set3(l->pos, x, y, z); }
EXPORT void VoxSoundSystemFramework_SetListenerOrientation(uint64_t id, float fx, float fy, float fz, float ux, float uy, float uz)
{
    Listener *l = findListener(id);
    if (l) { set3(l->front, fx, fy, fz); set3(l->up, ux, uy, uz); }
}
EXPORT void VoxSoundSystemFramework_SetListenerVelocity(uint64_t id, float x, float y, float z) { Listener *l = findListener(id); if (l) set3(l->vel, x, y, z); }

EXPORT void VoxSoundSystemFramework_SetVariable(const char *label, int value, uint64_t object) { if (liveObject(object)) { Variable *v = variable(label, object, 1); if (v) v->number = (float)value; } }
EXPORT void VoxSoundSystemFramework_SetVariable0(const char *label, float value, uint64_t object) { if (liveObject(object)) { Variable *v = variable(label, object, 1); if (v) v->number = value; } }
EXPORT void VoxSoundSystemFramework_SetVariable1(const char *label, const char *value, uint64_t object)
{
    if (!liveObject(object)) return;
    Variable *v = variable(label, object, 2);
    if (v) { free(v->text); v->text = dup(value); }
}

EXPORT uint8_t VoxSoundSystemFramework_AddExposedInternalParameters(uint64_t contact, const char *guid, uint64_t mask)
{
    if (!guid || !liveObject(contact)) return 0;
    for (int i = 0; i < exposedCount; i++) if (exposed[i].contact == contact && same(exposed[i].guid, guid)) { exposed[i].mask |= mask; return 1; }
    Exposed *e = PUSH(exposed);
    e->contact = contact; e->guid = dup(guid); e->mask = mask;
    return 1;
}

EXPORT uint8_t VoxSoundSystemFramework_RemoveExposedInternalParameters(uint64_t contact, const char *guid, uint64_t mask)
{
    for (int i = 0; i < exposedCount; i++) if (exposed[i].contact == contact && same(exposed[i].guid, guid) && (exposed[i].mask & mask)) { exposed[i].mask &= ~mask; return 1; }
    return 0;
}

EXPORT uint8_t VoxSoundSystemFramework_GetExposedInternalParameterValue(uint64_t contact, const char *guid, uint64_t parameter, float *out)
{
    for (int i = 0; i < exposedCount; i++)
        if (exposed[i].contact == contact && same(exposed[i].guid, guid) && (exposed[i].mask & parameter)) { if (out) *out = 0.0f; return 1; }
    return 0;
}

EXPORT int VoxSoundSystemFramework_GetUserParametersCount(void) { return USER_PARAM_COUNT; }
EXPORT int VoxSoundSystemFramework_GetUserParameterType(int i) { return i >= 0 && i < USER_PARAM_COUNT ? userParams[i].type : -1; }
EXPORT int VoxSoundSystemFramework_GetUserParameterDefinition(int i) { return i >= 0 && i < USER_PARAM_COUNT ? userParams[i].definition : -1; }
EXPORT const char *VoxSoundSystemFramework_GetUserParameterValue(int i) { return i >= 0 && i < USER_PARAM_COUNT ? userParams[i].value : NULL; }

EXPORT void VoxSoundSystemFramework_SetUserParameter(int definition, int type, const char *value)
{
    for (int i = 0; i < USER_PARAM_COUNT; i++)
        if (userParams[i].definition == definition && userParams[i].type == type && value) {
            strncpy(userParams[i].value, value, sizeof(userParams[i].value) - 1);
            if (definition == 7) audioRecording = same(value, "True") || same(value, "true");
        }
}

EXPORT int VoxSoundSystemFramework_SuspendEngine(void) { suspended = 1; return 0; }
EXPORT int VoxSoundSystemFramework_ResumeEngine(void) { suspended = 0; return 0; }
EXPORT int VoxSoundSystemFramework_ResetDriver(void) { return 0; }
EXPORT int VoxSoundSystemFramework_AllowAudioRecording(uint8_t allowed) { audioRecording = allowed != 0; return 0; }
EXPORT void VoxSoundSystemFramework_SetSoundWhileUnfocused(uint8_t allowed) { soundWhileUnfocused = allowed != 0; }
EXPORT uint8_t VoxSoundSystemFramework_GetSoundWhileUnfocused(void) { return (uint8_t)soundWhileUnfocused; }

/* Track states: 0 created, 1 playing, 2 paused. Cursor results: 0 Ok, 1 Invalid, 2 Unavailable, 3 ErrorUnknown. */
EXPORT uint64_t VoxSoundSystemFramework_AudioSyncReferenceCreate(const char *guid, uint64_t actor)
{
    if (!guid || !findActor(actor)) return 0;
    SyncRef *s = PUSH(syncRefs);
    s->id = nextId++; s->guid = dup(guid); s->actor = actor;
    return s->id;
}

EXPORT void VoxSoundSystemFramework_AudioSyncReferenceStart(uint64_t id)
{
    SyncRef *s = findSyncRef(id);
    if (s && s->state != 1) { s->state = 1; s->startedAt = now(); }
}

EXPORT void VoxSoundSystemFramework_AudioSyncReferencePause(uint64_t id)
{
    SyncRef *s = findSyncRef(id);
    if (s && s->state == 1) { s->cursor += now() - s->startedAt; s->state = 2; }
}

EXPORT uint8_t VoxSoundSystemFramework_AudioSyncReferenceGetCursorPosition(uint64_t id, double *outCursor, int *outStatus)
{
    SyncRef *s = findSyncRef(id);
    if (!s) { if (outStatus) *outStatus = 3; return 0; }
    if (s->state == 0) { if (outStatus) *outStatus = 2; return 0; }
    if (outCursor) *outCursor = s->cursor + (s->state == 1 && !suspended ? now() - s->startedAt : 0);
    if (outStatus) *outStatus = 0;
    return 1;
}

EXPORT void VoxSoundSystemFramework_AudioSyncReferenceDestroy(uint64_t id)
{
    for (int i = 0; i < syncRefsCount; i++) if (syncRefs[i].id == id) { free(syncRefs[i].guid); syncRefs[i] = syncRefs[--syncRefsCount]; return; }
}

/* Read-back for tests: what the sound engine would report. */
EXPORT uint8_t NativeVSSFramework_IsInitialized(void) { return (uint8_t)initialized; }
EXPORT uint8_t NativeVSSFramework_IsFileSystemRegistered(void) { return openFile != NULL; }
EXPORT uint8_t NativeVSSFramework_IsBankLoaded(const char *path)
{
    for (int i = 0; i < banksCount; i++) if (banks[i].loaded && same(banks[i].path, path)) return 1;
    return 0;
}
EXPORT uint8_t NativeVSSFramework_ActorExists(uint64_t id) { return findActor(id) != NULL; }
EXPORT int NativeVSSFramework_GetPlayCount(uint64_t actor, const char *guid)
{
    int n = 0;
    for (int i = 0; i < playbacksCount; i++) if (playbacks[i].actor == actor && same(playbacks[i].guid, guid)) n++;
    return n;
}
EXPORT uint8_t NativeVSSFramework_GetFloatVariable(const char *label, uint64_t object, float *out)
{
    for (int i = 0; i < variablesCount; i++)
        if (variables[i].object == object && variables[i].kind == 1 && same(variables[i].label, label)) { *out = variables[i].number; return 1; }
    return 0;
}
EXPORT const char *NativeVSSFramework_GetStringVariable(const char *label, uint64_t object)
{
    for (int i = 0; i < variablesCount; i++)
        if (variables[i].object == object && variables[i].kind == 2 && same(variables[i].label, label)) return variables[i].text;
    return NULL;
}
