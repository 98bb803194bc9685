/* Stand-in for the Firebase Crashlytics SDK binding (NativeFirebaseCrashlytics): nothing is sent; logs, custom keys,
   the user id and recorded exceptions are appended to crashlytics.log in the data folder (IXTAREX_DATA_PATH, set by the
   engine's file system; else the current directory). */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>

#define EXPORT __attribute__((visibility("default")))
#define LOG_FILE "crashlytics.log"

typedef void (*OnCheckForUnsentReportsCompleted)(const char *taskGUID, uint8_t result);
typedef struct { char *declaringClass, *function, *file; int line; } StackFrame;
typedef struct { char *name, *reason; StackFrame **frames; int count, capacity; } ExceptionModel;
typedef struct { uint8_t collectionEnabled; } Crashlytics;
typedef struct { void *attachEnv, *detachEnv, *getClass; } JNIWrapper;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static Crashlytics instance = { 1 };
static OnCheckForUnsentReportsCompleted onCheckCompleted;

static char *dup(const char *s) { return strdup(s ? s : ""); }

static void write_line(const char *format, ...) __attribute__((format(printf, 1, 2)));
static void write_line(const char *format, ...) {
	va_list args;
	FILE *file;
	char path[4096];
	const char *folder = getenv("IXTAREX_DATA_PATH");
	snprintf(path, sizeof path, "%s%s" LOG_FILE, folder ? folder : "", folder ? "/" : "");
	pthread_mutex_lock(&lock);
	file = fopen(path, "a");
	if (file) {
		va_start(args, format);
		vfprintf(file, format, args);
		va_end(args);
		fputc('\n', file);
		fclose(file);
	}
	pthread_mutex_unlock(&lock);
}

/* StackFrame */
EXPORT StackFrame *StackFrame_Construct(const char *declaringClass, const char *function, const char *file, int line) {
	StackFrame *frame = (StackFrame *)malloc(sizeof(StackFrame));
	frame->declaringClass = dup(declaringClass);
	frame->function = dup(function);
	frame->file = dup(file);
	frame->line = line;
	return frame;
}
EXPORT void StackFrame_Destruct(StackFrame *self) {
	free(self->declaringClass);
	free(self->function);
	free(self->file);
	free(self);
}
EXPORT const char *StackFrame_GetDeclaringClass(StackFrame *self) { return self->declaringClass; }
EXPORT const char *StackFrame_GetFunction(StackFrame *self) { return self->function; }
EXPORT const char *StackFrame_GetFile(StackFrame *self) { return self->file; }
EXPORT int StackFrame_GetLine(StackFrame *self) { return self->line; }

/* ExceptionModel: keeps its own copies of the frames. */
EXPORT ExceptionModel *ExceptionModel_Construct(const char *name, const char *reason) {
	ExceptionModel *model = (ExceptionModel *)calloc(1, sizeof(ExceptionModel));
	model->name = dup(name);
	model->reason = dup(reason);
	return model;
}
EXPORT void ExceptionModel_Destruct(ExceptionModel *self) {
	int i;
	for (i = 0; i < self->count; i++) StackFrame_Destruct(self->frames[i]);
	free(self->frames);
	free(self->name);
	free(self->reason);
	free(self);
}
EXPORT const char *ExceptionModel_GetName(ExceptionModel *self) { return self->name; }
EXPORT const char *ExceptionModel_GetReason(ExceptionModel *self) { return self->reason; }
EXPORT void ExceptionModel_AddStackFrame_private(ExceptionModel *self, StackFrame *frame) {
	if (self->count == self->capacity) {
		self->capacity = self->capacity ? self->capacity * 2 : 8;
		self->frames = (StackFrame **)realloc(self->frames, sizeof(StackFrame *) * self->capacity);
	}
	self->frames[self->count++] = StackFrame_Construct(frame->declaringClass, frame->function, frame->file, frame->line);
}
EXPORT StackFrame *ExceptionModel_GetStackFrame_private(ExceptionModel *self, int idx) {
	StackFrame *frame;
	if (idx < 0 || idx >= self->count) return NULL;
	frame = self->frames[idx];
	return StackFrame_Construct(frame->declaringClass, frame->function, frame->file, frame->line);
}
EXPORT void ExceptionModel_RemoveStackFrame(ExceptionModel *self, int idx) {
	if (idx < 0 || idx >= self->count) return;
	StackFrame_Destruct(self->frames[idx]);
	memmove(&self->frames[idx], &self->frames[idx + 1], sizeof(StackFrame *) * (self->count - idx - 1));
	self->count--;
}

/* FirebaseCrashlytics: one process-wide instance. */
EXPORT Crashlytics *GetNativeCrashlyticsInstance(void) { return &instance; }
EXPORT void SetOnCheckForUnsentReportsCompleted(OnCheckForUnsentReportsCompleted callback) { onCheckCompleted = callback; }
EXPORT void FirebaseCrashlytics_Destruct(Crashlytics *self) { (void)self; }
EXPORT int FirebaseCrashlytics_ProvokeNativeCrashFromUnhandled(Crashlytics *self) { (void)self; return 0; }
EXPORT void FirebaseCrashlytics_CheckForUnsentReports_private(Crashlytics *self, const char *taskGUID) {
	(void)self;
	if (onCheckCompleted) onCheckCompleted(taskGUID, 0);
}
EXPORT void FirebaseCrashlytics_DeleteUnsentReports(Crashlytics *self) { (void)self; }
EXPORT void FirebaseCrashlytics_SendUnsentReports(Crashlytics *self) { (void)self; }
EXPORT uint8_t FirebaseCrashlytics_DidCrashOnPreviousExecution(Crashlytics *self) { (void)self; return 0; }
EXPORT void FirebaseCrashlytics_SetCrashlyticsCollectionEnabled_private(Crashlytics *self, uint8_t enabled) { self->collectionEnabled = enabled != 0; }

EXPORT void FirebaseCrashlytics_Log(Crashlytics *self, const char *message) { (void)self; write_line("[log] %s", message ? message : ""); }
EXPORT void FirebaseCrashlytics_SetUserId(Crashlytics *self, const char *id) { (void)self; write_line("[user] %s", id ? id : ""); }
EXPORT void FirebaseCrashlytics_SetCustomKey(Crashlytics *self, const char *key, int64_t value) { (void)self; write_line("[key] %s = %lld", key, (long long)value); }
EXPORT void FirebaseCrashlytics_SetCustomKey0(Crashlytics *self, const char *key, const char *value) { (void)self; write_line("[key] %s = %s", key, value ? value : ""); }
EXPORT void FirebaseCrashlytics_SetCustomKey1(Crashlytics *self, const char *key, int32_t value) { (void)self; write_line("[key] %s = %d", key, value); }
EXPORT void FirebaseCrashlytics_SetCustomKey2(Crashlytics *self, const char *key, uint8_t value) { (void)self; write_line("[key] %s = %s", key, value ? "true" : "false"); }
EXPORT void FirebaseCrashlytics_SetCustomKey3(Crashlytics *self, const char *key, float value) { (void)self; write_line("[key] %s = %g", key, value); }
EXPORT void FirebaseCrashlytics_SetCustomKey4(Crashlytics *self, const char *key, double value) { (void)self; write_line("[key] %s = %g", key, value); }

EXPORT void FirebaseCrashlytics_RecordException_private(Crashlytics *self, ExceptionModel *model) {
	int i;
	(void)self;
	write_line("[exception] %s%s%s", model->name, *model->reason ? " | " : "", model->reason);
	for (i = 0; i < model->count; i++) {
		StackFrame *frame = model->frames[i];
		if (*frame->declaringClass)
			write_line("  at %s.%s (%s:%d)", frame->declaringClass, frame->function, frame->file, frame->line);
		else
			write_line("  %s", frame->function);
	}
}

/* JNIWrapper: the callbacks are kept; there is no Java VM to call them for. */
EXPORT JNIWrapper *JNIWrapper_Construct(void *onAttachEnv, void *onDetachEnv, void *onGetClass) {
	JNIWrapper *wrapper = (JNIWrapper *)malloc(sizeof(JNIWrapper));
	wrapper->attachEnv = onAttachEnv;
	wrapper->detachEnv = onDetachEnv;
	wrapper->getClass = onGetClass;
	return wrapper;
}
EXPORT void JNIWrapper_Destruct(JNIWrapper *self) { free(self); }
