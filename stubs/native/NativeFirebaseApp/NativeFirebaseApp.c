/* Stand-in for the Firebase app SDK binding (NativeFirebaseApp): no service; keeps apps, their options and the configuration the C# side reads back. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>

#define EXPORT __attribute__((visibility("default")))
#define DEFAULT_APP_NAME "__FIRAPP_DEFAULT"

enum { API_KEY, DATABASE_URL, GCM_SENDER_ID, GOOGLE_APP_ID, PROJECT_ID, STORAGE_BUCKET, ANDROID_CLIENT_ID,
       APP_GROUP_ID, BUNDLE_ID, CLIENT_ID, DEEP_LINK_URL_SCHEME, TRACKING_ID, OPTION_COUNT };

typedef struct { char *values[OPTION_COUNT]; } Options;
typedef struct App { char *name; Options *options; uint8_t dataCollection; struct App *next; } App;
typedef struct { Options *options; } OptionsRef;
typedef struct { App *app; } AppRef;
typedef struct { void *attachEnv, *detachEnv, *getClass; } JNIWrapper;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static App *apps;
static Options *defaultOptions;
static int8_t loggerLevel = 4;

static char *dup(const char *s) { return s ? strdup(s) : NULL; }
static Options *new_options(void) { return (Options *)calloc(1, sizeof(Options)); }

static App *find_app(const char *name) {
	App *app;
	for (app = apps; app; app = app->next)
		if (strcmp(app->name, name) == 0) return app;
	return NULL;
}

/* FirebaseOptions */
EXPORT Options *FirebaseOptions_GetDefaultOptions_private(void) {
	pthread_mutex_lock(&lock);
	if (!defaultOptions) defaultOptions = new_options();
	pthread_mutex_unlock(&lock);
	return defaultOptions;
}
EXPORT Options *FirebaseOptions_FromGoogleAppID(const char *googleAppID, const char *gcmSenderID) {
	Options *options = new_options();
	options->values[GOOGLE_APP_ID] = dup(googleAppID);
	options->values[GCM_SENDER_ID] = dup(gcmSenderID);
	return options;
}
EXPORT OptionsRef *FirebaseOptions_Construct(Options *nativeOptions) {
	OptionsRef *ref = (OptionsRef *)malloc(sizeof(OptionsRef));
	ref->options = nativeOptions ? nativeOptions : new_options();
	return ref;
}
EXPORT void FirebaseOptions_Destruct(OptionsRef *self) { free(self); }
EXPORT Options *FirebaseOptions_GetNativeInstance(OptionsRef *self) { return self->options; }

#define OPTION_GETTER(name, index) EXPORT const char *FirebaseOptions_Get##name(OptionsRef *self) { return self->options->values[index]; }
OPTION_GETTER(ApiKey, API_KEY)
OPTION_GETTER(DatabaseURL, DATABASE_URL)
OPTION_GETTER(GcmSenderID, GCM_SENDER_ID)
OPTION_GETTER(GoogleAppID, GOOGLE_APP_ID)
OPTION_GETTER(ProjectID, PROJECT_ID)
OPTION_GETTER(StorageBucket, STORAGE_BUCKET)
OPTION_GETTER(AndroidClientID, ANDROID_CLIENT_ID)
OPTION_GETTER(AppGroupID, APP_GROUP_ID)
OPTION_GETTER(BundleID, BUNDLE_ID)
OPTION_GETTER(ClientID, CLIENT_ID)
OPTION_GETTER(DeepLinkURLScheme, DEEP_LINK_URL_SCHEME)
OPTION_GETTER(TrackingID, TRACKING_ID)

/* FirebaseApp: apps live as long as the process; one per name, NULL is the default app. */
EXPORT App *FirebaseApp_InitializeApp0(Options *options, const char *name) {
	App *app;
	if (!options) options = FirebaseOptions_GetDefaultOptions_private();
	if (!name) name = DEFAULT_APP_NAME;
	pthread_mutex_lock(&lock);
	app = find_app(name);
	if (!app) {
		app = (App *)calloc(1, sizeof(App));
		app->name = strdup(name);
		app->options = options;
		app->dataCollection = 1;
		app->next = apps;
		apps = app;
	}
	pthread_mutex_unlock(&lock);
	return app;
}
EXPORT App *FirebaseApp_GetInstance(const char *name) {
	App *app;
	pthread_mutex_lock(&lock);
	app = find_app(name ? name : DEFAULT_APP_NAME);
	pthread_mutex_unlock(&lock);
	return app;
}
EXPORT AppRef *FirebaseApp_Construct(App *nativeFirebaseApp) {
	AppRef *ref = (AppRef *)malloc(sizeof(AppRef));
	ref->app = nativeFirebaseApp;
	return ref;
}
EXPORT void FirebaseApp_Destruct(AppRef *self) { free(self); }
EXPORT App *FirebaseApp_GetNativeInstance(AppRef *self) { return self->app; }
EXPORT Options *FirebaseApp_GetOptions(AppRef *self) { return self->app ? self->app->options : NULL; }
EXPORT const char *FirebaseApp_GetName(AppRef *self) { return self->app ? self->app->name : NULL; }
EXPORT uint8_t FirebaseApp_GetDataCollectionDefaultEnabled(AppRef *self) { return self->app ? self->app->dataCollection : 0; }
EXPORT void FirebaseApp_SetDataCollectionDefaultEnabled(AppRef *self, uint8_t enabled) { if (self->app) self->app->dataCollection = enabled != 0; }

/* FirebaseConfiguration */
EXPORT void FirebaseConfiguration_SetLoggerLevel(int8_t level) { loggerLevel = level; }
EXPORT void FirebaseConfiguration_Destruct(void *self) { free(self); }

/* JNIWrapper: the callbacks are kept; there is no Java VM to call them for. */
EXPORT JNIWrapper *JNIWrapper_Construct(void *onAttachEnv, void *onDetachEnv, void *onGetClass) {
	JNIWrapper *wrapper = (JNIWrapper *)malloc(sizeof(JNIWrapper));
	wrapper->attachEnv = onAttachEnv;
	wrapper->detachEnv = onDetachEnv;
	wrapper->getClass = onGetClass;
	return wrapper;
}
EXPORT void JNIWrapper_Destruct(JNIWrapper *self) { free(self); }
