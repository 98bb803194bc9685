/* Stand-in for the online services library (NativeCaptainPlanet): billing answers unpaid, ads are blank videos watched to their end, social is not signed in,
   tracking events go to <data>/tracking.log, Gaia initialises towards the loopback server stand-in, other online requests fail without a server, Hestia storage and game options are kept locally. */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include "native_string.h"

#define EXPORT __attribute__((visibility("default")))
#define NOOP(name, ...) EXPORT void name(__VA_ARGS__) {}
#define RET(type, value, name, ...) EXPORT type name(__VA_ARGS__) { return value; }
#define HANDLE_STR(value, name, ...) EXPORT char *name(__VA_ARGS__) { return native_string_create(value); }
#define NO 0
#define STANDIN_MARK "NCP-STANDIN:"
#define ERR_NO_SERVER 503
#define ERR_NOT_PAID 1

typedef void *P;
typedef unsigned char B1;
typedef void (*Fn)(void);
typedef struct { int Top, Left, Bottom, Right; } Insets;

/* data folder: the path CaptainPlanet_OnCreate_private receives, else ./data */
static char dataDir[1024] = "data";

static char *dup_str(const char *s) { return strdup(s ? s : ""); }

static void make_dirs(const char *dir) {
	char tmp[1024];
	snprintf(tmp, sizeof tmp, "%s", dir);
	for (char *p = tmp + 1; *p; p++)
		if (*p == '/') { *p = 0; mkdir(tmp, 0755); *p = '/'; }
	mkdir(tmp, 0755);
}

static FILE *open_data(const char *name, const char *mode) {
	char path[2048];
	make_dirs(dataDir);
	snprintf(path, sizeof path, "%s/%s", dataDir, name);
	return fopen(path, mode);
}

static void track(const char *fmt, ...) {
	FILE *f = open_data("tracking.log", "a");
	if (!f) return;
	va_list ap;
	va_start(ap, fmt);
	vfprintf(f, fmt, ap);
	va_end(ap);
	fputc('\n', f);
	fclose(f);
}

/* ---- CaptainPlanet ---- */
enum { CB_GAIA_REQUEST, CB_GAIA_INIT, CB_GAIA_FAST, CB_ALIAS, CB_NEWS, CB_COMPLIANCY, CB_DIDOMI, CB_ATT, CB_REDIRECT, CB_IGB_EXIT,
	CB_IGB_ERR, CB_AUTOMATION, CB_COUNT };
typedef struct { Fn cb[CB_COUNT]; int gaiaPending, age, gender; char *options; } CaptainPlanet;
static CaptainPlanet *gaiaOwner;

EXPORT P CaptainPlanet_Construct(void) { return calloc(1, sizeof(CaptainPlanet)); }
EXPORT void CaptainPlanet_Destruct(P self) { free(((CaptainPlanet *)self)->options); free(self); }

#define SET_CB(name, slot) EXPORT void CaptainPlanet_##name(P self, Fn cb) { ((CaptainPlanet *)self)->cb[slot] = cb; }
SET_CB(setGaiaRequestAdapterCallback, CB_GAIA_REQUEST) SET_CB(setGaiaInitializedCallback, CB_GAIA_INIT)
SET_CB(setGaiaFastInitializedCallback, CB_GAIA_FAST) SET_CB(setUserAliasAvailableCallback, CB_ALIAS)
SET_CB(setUnreadNewsChangedCallback, CB_NEWS) SET_CB(setCompliancyCallback, CB_COMPLIANCY)
SET_CB(setDidomiSDKReadyCallback, CB_DIDOMI) SET_CB(setATTrackingCallback, CB_ATT)
SET_CB(setRedirectFromPopupCallback, CB_REDIRECT) SET_CB(setIGBExitCallback, CB_IGB_EXIT)
SET_CB(setIGBOnErrorCallback, CB_IGB_ERR) SET_CB(setAutomationEventCallback, CB_AUTOMATION)

EXPORT void CaptainPlanet_OnCreate_private(P self, const char *clientID, const char *pid, const char *ggiStr, int ggi, const char *version,
	const char *igpCode, const char *gameOptionsJson, const char *glotDataPath, P eventsJson, int64_t eventsJsonSize) {
	CaptainPlanet *cp = self;
	free(cp->options);
	cp->options = dup_str(gameOptionsJson);
	gaiaOwner = cp;
	if (glotDataPath && *glotDataPath) snprintf(dataDir, sizeof dataDir, "%s", glotDataPath);
}
NOOP(CaptainPlanet_OnDestroy_private, P self)

static void ads_update(void);

/* Gaia initialisation on the next update: a fast init with a loopback federation URL (the game's server stand-in), then
   ConnectionStatus.Success; the Pandora and federation URLs are that loopback URL */
#define GAIA_FEDERATION_URL "http://127.0.0.1"
EXPORT B1 CaptainPlanet_Init_Gaia_private(P self) { ((CaptainPlanet *)self)->gaiaPending = 1; return 1; }
EXPORT void CaptainPlanet_OnUpdate_private(P self, double dt) {
	CaptainPlanet *cp = self;
	if (cp->gaiaPending) {
		cp->gaiaPending = 0;
		if (cp->cb[CB_GAIA_FAST]) ((void (*)(const char *))cp->cb[CB_GAIA_FAST])(GAIA_FEDERATION_URL);
		if (cp->cb[CB_GAIA_INIT]) ((void (*)(int, const char *))cp->cb[CB_GAIA_INIT])(0, "");
	}
	ads_update();
}
EXPORT B1 CaptainPlanet_Gaia_IsInitializing(P self) { return ((CaptainPlanet *)self)->gaiaPending != 0; }

RET(B1, 1, CaptainPlanet_Init_GLOTv3_private, P self, P eventsJson, int64_t size)
RET(B1, 1, CaptainPlanet_Init_IAP_private, P self, const char *fakeBillingFile, const char *bundleId)
RET(B1, 1, CaptainPlanet_Init_PopUps_private, P self)
RET(B1, 1, CaptainPlanet_Init_PopUps_private0, P self, Insets insets)
RET(B1, 1, CaptainPlanet_Init_CRM_private, P self)
RET(B1, 1, CaptainPlanet_Init_InGameBrowser_private, P self)

/* compliancy is decided locally: the age gate is asked for until an age is registered; the age given is kept in <data>/compliancy */
static void compliancy(CaptainPlanet *cp, int ageGateNeeded) {
	if (cp->cb[CB_COMPLIANCY]) ((void (*)(int, B1))cp->cb[CB_COMPLIANCY])(0, (B1)ageGateNeeded);
}
EXPORT void CaptainPlanet_InitCompliancy_private(P self) {
	CaptainPlanet *cp = self;
	FILE *f = open_data("compliancy", "r");
	if (f) { if (fscanf(f, "%d %d", &cp->age, &cp->gender) != 2) cp->age = 0; fclose(f); }
	compliancy(cp, cp->age <= 0);
}
EXPORT void CaptainPlanet_RegisterCompliancy_private(P self, int age, int gender) {
	CaptainPlanet *cp = self;
	cp->age = age;
	cp->gender = gender;
	FILE *f = open_data("compliancy", "w");
	if (f) { fprintf(f, "%d %d\n", age, gender); fclose(f); }
	compliancy(cp, age <= 0);
}
EXPORT void CaptainPlanet_SetGender(P self, int gender) { ((CaptainPlanet *)self)->gender = gender; }
EXPORT int CaptainPlanet_GetCompliancyAge(P self) { return ((CaptainPlanet *)self)->age; }
EXPORT int CaptainPlanet_GetCompliancyGender(P self) { return ((CaptainPlanet *)self)->gender; }
RET(B1, NO, CaptainPlanet_IsRestrictionPresent, P self, int restriction)

RET(B1, NO, CaptainPlanet_IsCMPSupported_private, P self)
EXPORT void CaptainPlanet_Init_CMP_private(P self, B1 enabled) {
	CaptainPlanet *cp = self;
	if (cp->cb[CB_DIDOMI]) ((void (*)(void))cp->cb[CB_DIDOMI])();
}
RET(B1, NO, CaptainPlanet_CMP_ShouldConsentBeCollected, P self)
HANDLE_STR("", CaptainPlanet_CMP_GetNoticeText, P self)
NOOP(CaptainPlanet_CMP_ShowVendors, P self) NOOP(CaptainPlanet_CMP_SetUserAgreeToAll, P self)
NOOP(CaptainPlanet_CMP_SetUserDisagreeToAll, P self) NOOP(CaptainPlanet_CMP_ShowPreferences, P self)

EXPORT void CaptainPlanet_RequestTrackingAuthorization_private(P self) {
	CaptainPlanet *cp = self;
	if (cp->cb[CB_ATT]) ((void (*)(int))cp->cb[CB_ATT])(1);
}
RET(B1, NO, CaptainPlanet_TrackingAuthorizationNeeded_private, P self)

RET(B1, NO, CaptainPlanet_OnBackPressed_private, P self)
RET(B1, NO, CaptainPlanet_IsPopUpShowing_private, P self)
NOOP(CaptainPlanet_OnWillResignActive_private, P self) NOOP(CaptainPlanet_OnBecameActive_private, P self)
NOOP(CaptainPlanet_OnPause_private, P self) NOOP(CaptainPlanet_OnResume_private, P self)
NOOP(CaptainPlanet_OnSetDeviceResolution_private, P self, float w, float h)
NOOP(CaptainPlanet_DispatchHestiaConfig_private, P self, const char *config)
NOOP(CaptainPlanet_OnLanguageChanged_private, P self, const char *languageCode)
NOOP(CaptainPlanet_LaunchIGP_private, P self, int languageIndex)
RET(B1, NO, CaptainPlanet_IsInFreemiumIGP_private, P self)
EXPORT char *CaptainPlanet_GetPlatformDownloadDirectory_private(P self) { return native_string_create(dataDir); }

/* the device's network (Wi-Fi) is up: it reaches the server stand-in on loopback */
RET(B1, 1, CaptainPlanet_Platform_IsNetworkAvailable_private, P self)
RET(B1, 1, CaptainPlanet_Platform_IsWifiAvailable_private, P self)
HANDLE_STR("", CaptainPlanet_Platform_GetCountryCode_private, P self)
HANDLE_STR("en", CaptainPlanet_Platform_GetLanguage_private, P self)
HANDLE_STR("", CaptainPlanet_Platform_GetGeolocation_private, P self)
HANDLE_STR("", CaptainPlanet_Platform_GetHDIDFV_private, P self)
NOOP(CaptainPlanet_ShareFile_private, P self, P filePath, P title, P message, P description)

NOOP(CaptainPlanet_Gaia_SetAccessTokenScope, P self, const char *scope)
HANDLE_STR(GAIA_FEDERATION_URL, CaptainPlanet_Gaia_GetPandoraURL_private, P self)
HANDLE_STR(GAIA_FEDERATION_URL, CaptainPlanet_Gaia_GetFederationURL_private, P self)
HANDLE_STR("", CaptainPlanet_Gaia_GetAnonymousCredential_private, P self)
HANDLE_STR("", CaptainPlanet_Gaia_GetAnonymousPassword_private, P self)
HANDLE_STR("", CaptainPlanet_Gaia_GetAccessToken_private, P self)
HANDLE_STR("", CaptainPlanet_Gaia_GetFedId_private, P self)
HANDLE_STR("", CaptainPlanet_Gaia_GetShiftedAlias_private, P self)
HANDLE_STR("", CaptainPlanet_Gaia_GetGDID_private, P self)
HANDLE_STR("", CaptainPlanet_Gaia_GetDataCenter_private, P self)
NOOP(CaptainPlanet_Gaia_ResetSavedDataCenter, P self)
NOOP(CaptainPlanet_Gaia_SetSavedDataCenter, P self, const char *dataCenter)
NOOP(CaptainPlanet_Gaia_ResetDeviceGLUID, void)

RET(B1, 1, CaptainPlanet_CRM_TriggerPointcut, P self, const char *location, const char *dataJson)
NOOP(CaptainPlanet_SetCRMOnlineStatus, P self, B1 connected)

/* game options: value of "name" in the JSON received at OnCreate (first match, any depth) */
static const char *option(P self, const char *name) {
	const char *json = ((CaptainPlanet *)self)->options;
	size_t n = name ? strlen(name) : 0;
	for (const char *p = json ? strchr(json, '"') : NULL; p && n; p = strchr(p + 1, '"')) {
		if (strncmp(p + 1, name, n) || p[n + 1] != '"') continue;
		const char *v = p + n + 2;
		while (*v == ' ' || *v == '\t' || *v == '\r' || *v == '\n') v++;
		if (*v != ':') continue;
		for (v++; *v == ' ' || *v == '\t' || *v == '\r' || *v == '\n'; v++);
		return v;
	}
	return NULL;
}
EXPORT int CaptainPlanet_GameOptions2_GetInt(P self, const char *name) { const char *v = option(self, name); return v ? (int)strtol(v, NULL, 10) : 0; }
EXPORT float CaptainPlanet_GameOptions2_GetFloat(P self, const char *name) { const char *v = option(self, name); return v ? strtof(v, NULL) : 0; }
EXPORT B1 CaptainPlanet_GameOptions2_GetBool(P self, const char *name) {
	const char *v = option(self, name);
	return v && (!strncmp(v, "true", 4) || (*v >= '1' && *v <= '9'));
}
EXPORT char *CaptainPlanet_GameOptions2_GetString(P self, const char *name) {
	const char *v = option(self, name), *end;
	if (!v || *v != '"' || !(end = strchr(v + 1, '"'))) return native_string_create("");
	return native_string_create_n(v + 1, (size_t)(end - v - 1));
}

NOOP(CaptainPlanet_InGameBrowser_RefreshUnreadNewsNumber, P self) NOOP(CaptainPlanet_InGameBrowser_ShowCustomerCare, P self)
NOOP(CaptainPlanet_InGameBrowser_ShowCustomerCareWithBANType, P self, int banType)
NOOP(CaptainPlanet_InGameBrowser_OpenPage, P self, int page) NOOP(CaptainPlanet_InGameBrowser_OpenURL, P self, const char *url)
RET(B1, NO, CaptainPlanet_InGameBrowser_IsDisplayed, P self)
NOOP(CaptainPlanet_InGameBrowser_Close, P self) NOOP(CaptainPlanet_InGameBrowser_Update, P self)
NOOP(CaptainPlanet_OnlineFramework_SendConnectivityEvent, P self, int type, int status, const char *details)
NOOP(CaptainPlanet_PrivacyPolicy_Remove, P self)
NOOP(CaptainPlanet_RegisterEndPoint_private, P self, const char *deviceToken) NOOP(CaptainPlanet_UnRegisterEndPoint_private, P self)
NOOP(CaptainPlanet_TestNativeCrash, void)
HANDLE_STR("", CaptainPlanet_GetBuildDefines, void)

/* the stand-in's own format: a marker before the text; nothing else is decrypted */
EXPORT char *CaptainPlanet_EncryptData(P self, const char *data) {
	size_t n = strlen(STANDIN_MARK) + (data ? strlen(data) : 0) + 1;
	char *text = malloc(n);
	snprintf(text, n, "%s%s", STANDIN_MARK, data ? data : "");
	char *h = native_string_create(text);
	free(text);
	return h;
}
EXPORT char *CaptainPlanet_DecryptData(P self, const char *data) {
	size_t m = strlen(STANDIN_MARK);
	return native_string_create(data && !strncmp(data, STANDIN_MARK, m) ? data + m : "");
}

/* ---- Gaia requests: no server, every request ends at once with an error code (asset downloads below) ---- */
NOOP(GaiaAsync_Destruct, P self)
RET(int, ERR_NO_SERVER, GaiaAsync_GetBanMessage_private, P request, P errorResponse)
RET(int, ERR_NO_SERVER, GaiaAsync_GetCredentialList_private, P request)
RET(int, ERR_NO_SERVER, GaiaAsync_GetSeshatProfile_private, P request)
/* an asset download (Iris) is served from the server stand-in's folder <data>/Server/iris/ (the save folder's sibling) into
   <save>/<folder>/<name>.data, then completed with 0; an asset not there fails as without a server */
EXPORT int GaiaAsync_GetAndSaveAsset_private(P request, const char *assetName, const char *folder) {
	char src[2048], dst[2048], buf[4096];
	snprintf(src, sizeof src, "%s/../Server/iris/%s", dataDir, assetName);
	FILE *in = gaiaOwner && gaiaOwner->cb[CB_GAIA_REQUEST] ? fopen(src, "rb") : NULL;
	if (!in) return ERR_NO_SERVER;
	snprintf(dst, sizeof dst, "%s/%s", dataDir, folder);
	make_dirs(dst);
	snprintf(dst, sizeof dst, "%s/%s/%s.data", dataDir, folder, assetName);
	FILE *out = fopen(dst, "wb");
	for (size_t n; out && (n = fread(buf, 1, sizeof buf, in)) > 0;) fwrite(buf, 1, n, out);
	fclose(in);
	if (!out || fclose(out)) return ERR_NO_SERVER;
	((void (*)(P, int, const char *))gaiaOwner->cb[CB_GAIA_REQUEST])(request, 0, "");
	return 0;
}
RET(int, ERR_NO_SERVER, GaiaAsync_RequestSecuredMessages_private, P request)
EXPORT char *GaiaAsync_GetIrisBaseFolder_private(void) { return native_string_create(dataDir); }

/* ---- Hestia storage: files in the data folder, in the stand-in's format ---- */
EXPORT P HestiaStorage_Construct(void) { return calloc(1, 1); }
EXPORT void HestiaStorage_Destruct(P self) { free(self); }
EXPORT char *HestiaStorage_LoadDecryptedData_private(P self, const char *filename, B1 fallbackOnFail) {
	FILE *f = open_data(filename, "rb");
	if (!f) return native_string_create("");
	fseek(f, 0, SEEK_END);
	long n = ftell(f);
	fseek(f, 0, SEEK_SET);
	char *buf = calloc(1, (size_t)(n > 0 ? n : 0) + 1);
	size_t got = fread(buf, 1, (size_t)(n > 0 ? n : 0), f);
	buf[got] = 0;
	fclose(f);
	char *h = CaptainPlanet_DecryptData(self, buf);
	free(buf);
	return h;
}
EXPORT B1 HestiaStorage_EncryptAndSaveData_private(P self, const char *filename, const char *json) {
	FILE *f = open_data(filename, "wb");
	if (!f) return 0;
	int ok = fprintf(f, "%s%s", STANDIN_MARK, json ? json : "") >= 0;
	return (B1)(fclose(f) == 0 && ok);
}

/* ---- IAP: a purchase (or a pending transaction) ends unpaid on the next update ---- */
typedef void (*TransactionFinishedFn)(const char *entryId, const char *ecommId, int errorCode, char *message, char *error);
typedef struct { Fn refreshed; TransactionFinishedFn finished; Fn packPurchased; char **queue; int count; char *refresh; } IAPManager;

EXPORT P IAPManager_Construct(Fn refreshed, TransactionFinishedFn finished, Fn packPurchased) {
	IAPManager *m = calloc(1, sizeof *m);
	m->refreshed = refreshed; m->finished = finished; m->packPurchased = packPurchased;
	return m;
}
EXPORT void IAPManager_Destruct(P self) {
	IAPManager *m = self;
	for (int i = 0; i < m->count; i++) free(m->queue[i]);
	free(m->queue);
	free(m->refresh);
	free(m);
}
static void enqueue(IAPManager *m, const char *entryId) {
	m->queue = realloc(m->queue, sizeof(char *) * (size_t)(m->count + 1));
	m->queue[m->count++] = dup_str(entryId);
}
/* Only a test's own call sets the next purchase paid: it then finishes with this transaction id and no error. */
static char *paidTransactionId;
EXPORT void StandIn_SetNextPurchasePaid(const char *transactionId) { free(paidTransactionId); paidTransactionId = dup_str(transactionId); }
EXPORT void IAPManager_OnUpdate_private(P self, double dt) {
	IAPManager *m = self;
	if (m->refresh) {
		char *items = native_string_create(m->refresh);
		free(m->refresh);
		m->refresh = NULL;
		if (m->refreshed) ((void (*)(char *))m->refreshed)(items);
		native_string_destroy(items);
	}
	while (m->count) {
		char *entryId = m->queue[0];
		memmove(m->queue, m->queue + 1, sizeof(char *) * (size_t)--m->count);
		char *paid = paidTransactionId;
		paidTransactionId = NULL;
		char *message = native_string_create(paid ? "" : "Purchase not paid: no billing service.");
		char *error = native_string_create(paid ? "" : "BILLING_UNAVAILABLE");
		if (m->finished) m->finished(entryId, paid ? paid : "", paid ? 0 : ERR_NOT_PAID, message, error);
		free(paid);
		native_string_destroy(message);
		native_string_destroy(error);
		free(entryId);
	}
}
EXPORT B1 IAPManager_BuyIapItem(P self, const char *entryId, int purchaseLocation) { enqueue(self, entryId); return 1; }
EXPORT void IAPManager_AddPendingTransaction(P self, const char *transactionId, const char *entryId) { enqueue(self, entryId); }
EXPORT B1 IAPManager_HasPendingTransaction(P self) { return ((IAPManager *)self)->count > 0; }
EXPORT void IAPManager_HandlePendingTransaction(P self) { IAPManager_OnUpdate_private(self, 0); }
EXPORT char *IAPManager_GetActiveTransactionEntryIds(P self) {
	IAPManager *m = self;
	size_t n = 1;
	for (int i = 0; i < m->count; i++) n += strlen(m->queue[i]) + 1;
	char *text = calloc(1, n);
	for (int i = 0; i < m->count; i++) {
		if (i) strcat(text, ",");
		strcat(text, m->queue[i]);
	}
	char *h = native_string_create(text);
	free(text);
	return h;
}
RET(B1, NO, IAPManager_CheckIfLimitationsActive, P self)
NOOP(IAPManager_AddIapSignature_private, P self, P version, P key, uint32_t seed1, uint32_t seed2)
NOOP(IAPManager_ClearIapSignatures_private, P self)
NOOP(IAPManager_SetIapKey_private, P self, uint32_t k0, uint32_t k1, uint32_t k2, uint32_t k3)
NOOP(IAPManager_SetIapGameObject_private, P self, P data, uint32_t seed1, uint32_t seed2)
/* the store answers its refresh on the next update with the config's catalogue: its "prices" as the "items" on sale */
EXPORT void IAPManager_RefreshStore_internal(P self, const char *iapConfig) {
	IAPManager *m = self;
	const char *key = strstr(iapConfig ? iapConfig : "", "\"prices\"");
	if (!key) return;
	free(m->refresh);
	m->refresh = malloc(strlen(iapConfig) + 1);
	snprintf(m->refresh, strlen(iapConfig) + 1, "%.*s\"items\"%s", (int)(key - iapConfig), iapConfig, key + 8);
}
NOOP(IAPManager_OnReconnect, P self)

/* ---- Ads: no network; a blank video is ready at each of the game's rewarded placements from the update after its ads
   manager starts (enables tracking), and a video or interstitial shown is watched to its end at once ---- */
enum { AD_APPID, AD_AVAILABLE, AD_VIEW, AD_FINISHED, AD_REWARD, AD_ERROR, AD_PAUSE, AD_RESUME, AD_COUNT };
enum { ADS_INTERSTITIAL = 1, ADS_INCENTIVISED = 3, PROVIDER_GLADS = 2 };
typedef struct { Fn cb[AD_COUNT]; } AdEvents;
typedef struct { AdEvents *events; int announce; } Ads;
typedef void (*AdShownFn)(int adType, int provider, const char *location, const char *uuid, int campaignId, int creativeId);
static const char *readyPlacements[] = { "enter_section_IV_Lottery", "enter_section_IV_RandomBooster", "enter_section_IV_LifeRefill" };
static Ads *ads;
EXPORT P AdEvents_Construct(void) { return calloc(1, sizeof(AdEvents)); }
EXPORT void AdEvents_Destruct(P self) { free(self); }
#define AD_CB(name, slot) \
	EXPORT Fn AdEvents_Get##name(P self) { return ((AdEvents *)self)->cb[slot]; } \
	EXPORT void AdEvents_Set##name(P self, Fn cb) { ((AdEvents *)self)->cb[slot] = cb; }
AD_CB(GetAppId, AD_APPID) AD_CB(OnAdAvailableChanged, AD_AVAILABLE) AD_CB(OnAdView, AD_VIEW) AD_CB(OnAdFinished, AD_FINISHED)
AD_CB(OnAdReward, AD_REWARD) AD_CB(OnAdError, AD_ERROR) AD_CB(OnPauseMusic, AD_PAUSE) AD_CB(OnResumeMusic, AD_RESUME)

EXPORT P AdsManager_Construct(P adEvents) { Ads *m = calloc(1, sizeof *m); m->events = adEvents; return ads = m; }
EXPORT void AdsManager_Destruct(P self) { if (ads == self) ads = NULL; free(self); }
static void ads_update(void) {
	if (!ads || !ads->announce || !ads->events->cb[AD_AVAILABLE]) return;
	ads->announce = 0;
	for (size_t i = 0; i < sizeof readyPlacements / sizeof readyPlacements[0]; i++)
		((void (*)(const char *, B1))ads->events->cb[AD_AVAILABLE])(readyPlacements[i], 1);
}
static void watch(Ads *m, int adType, const char *location) {
	Fn *cb = m->events->cb;
	const char *at = location ? location : "";
	if (cb[AD_PAUSE]) cb[AD_PAUSE]();
	if (cb[AD_VIEW]) ((AdShownFn)cb[AD_VIEW])(adType, PROVIDER_GLADS, at, "", 0, 0);
	if (adType == ADS_INCENTIVISED && cb[AD_REWARD])
		((void (*)(int, int, B1, const char *, const char *, const char *, int, int))cb[AD_REWARD])(adType, PROVIDER_GLADS, 1, "", at, "", 0, 0);
	if (cb[AD_FINISHED]) ((AdShownFn)cb[AD_FINISHED])(adType, PROVIDER_GLADS, at, "", 0, 0);
	if (cb[AD_RESUME]) cb[AD_RESUME]();
}
NOOP(AdsManager_ShowBanner, P self, P location)
EXPORT void AdsManager_ShowInterstitial(P self, P location) { watch(self, ADS_INTERSTITIAL, location); }
EXPORT B1 AdsManager_ShowIncentivized(P self, P location) { watch(self, ADS_INCENTIVISED, location); return 1; }
NOOP(AdsManager_ShowOfferwall, P self, P location)
NOOP(AdsManager_HideAds, P self) NOOP(AdsManager_HideBanners, P self) NOOP(AdsManager_HideInterstitials, P self)
NOOP(AdsManager_HideIncentivizeds, P self) NOOP(AdsManager_HideOfferwalls, P self)
HANDLE_STR("", AdsManager_GetGLAdsCachedAssetPath, P self, int adType)
EXPORT void AdsManager_EnableTracking(P self) { ((Ads *)self)->announce = 1; }
NOOP(AdsManager_DisableTracking, P self)

/* ---- Social: callbacks kept, never signed in; a login ends on the next update, then its connection is checked ---- */
typedef struct { Fn connection, avatar; void (*loginFinished)(int); Fn block, unblock; int loginPending, loginType; } SocialManager;
EXPORT P SocialManager_Construct(Fn connection, Fn avatar, void (*loginFinished)(int)) {
	SocialManager *s = calloc(1, sizeof *s);
	s->connection = connection; s->avatar = avatar; s->loginFinished = loginFinished;
	return s;
}
EXPORT void SocialManager_Destruct(P self) { free(self); }
EXPORT void SocialManager_SetScreenCallbacks_private(P self, Fn block, Fn unblock) {
	SocialManager *s = self;
	s->block = block; s->unblock = unblock;
}
EXPORT void SocialManager_Login(P self, int type) { SocialManager *s = self; s->loginPending = 1; s->loginType = type; }
EXPORT void SocialManager_OnUpdate_private(P self) {
	SocialManager *s = self;
	if (s->loginPending && s->loginFinished) { s->loginPending = 0; s->loginFinished(s->loginType); if (s->connection) ((void (*)(int))s->connection)(s->loginType); }
}
EXPORT void SocialManager_Reset_private(P self) { ((SocialManager *)self)->loginPending = 0; }
NOOP(SocialManager_SetSnsConfig_private, P self, P config)
RET(B1, NO, SocialManager_IsSNSSupported, P self, int type)
RET(B1, NO, SocialManager_IsLoginSNS, P self, int type)
NOOP(SocialManager_Init, P self, int type) NOOP(SocialManager_Logout, P self, int type)
NOOP(SocialManager_OpenAchievementMenu, P self, int type) NOOP(SocialManager_GotAchievement, P self, int type, P achievement)
NOOP(SocialManager_ResetAchievements, P self, int type) NOOP(SocialManager_OpenLeaderboardMenu, P self, int type)
NOOP(SocialManager_PostLeaderboardScore, P self, int type, P leaderboardId, int32_t score)
NOOP(SocialManager_DownloadFacebookAvatar, P self)
RET(B1, NO, SocialManager_SaveAvatar, P self, P path)
RET(const char *, "", SocialManager_GetSecret, P self, int type)
RET(const char *, "", SocialManager_GetName, P self, int type)
RET(const char *, "", SocialManager_GetUid, P self, int type)

/* ---- Tracking: GLOT and Singular events appended to <data>/tracking.log ---- */
EXPORT P GLOTManager_Construct(void) { return calloc(1, 1); }
EXPORT void GLOTManager_Destruct(P self) { free(self); }
EXPORT void GLOTManager_TrackEvent_private(P self, int eventId, const char *json) { track("GLOT\t%d\t%s", eventId, json ? json : ""); }

EXPORT P SingularModule_Construct(void) { return calloc(1, 1); }
EXPORT void SingularModule_Destruct(P self) { free(self); }
NOOP(SingularModule_Initialize, P self, P customUserId)
NOOP(SingularModule_SetFCMDeviceToken, P self, P token)
NOOP(SingularModule_SetIdentifier, P self, P id)
EXPORT void SingularModule_SendEventArgs(P self, const char *eventName, const char *param) {
	track("Singular\t%s\t%s", eventName ? eventName : "", param ? param : "");
}
EXPORT void SingularModule_SendCustomRevenue(P self, const char *eventName, const char *currency, double price, int productId,
	P transactionId, P receipt, P storeSignature) {
	track("Singular\t%s\trevenue\t%s\t%.2f\t%d", eventName ? eventName : "", currency ? currency : "", price, productId);
}

/* ---- QA automation: callbacks kept, no automation tool attached ---- */
EXPORT P QAAutomationFrameworkComponent_Construct(Fn ask, Fn askAsync, Fn hierarchy) {
	Fn *q = calloc(3, sizeof(Fn));
	q[0] = ask; q[1] = askAsync; q[2] = hierarchy;
	return q;
}
EXPORT void QAAutomationFrameworkComponent_Destruct(P self) { free(self); }
NOOP(QAAutomationFrameworkComponent_UpdateNativeManager, P self) NOOP(QAAutomationFrameworkComponent_StartNativeManager, P self)
RET(B1, NO, QAAutomationFrameworkComponent_AddObjectAtPath, P self, P path, P itemJson)
NOOP(QAAutomationFrameworkComponent_SetMethodInfoResult, P self, P json)
NOOP(QAAutomationFrameworkComponent_SetMethodInfoResultAsync, P self, P json, int requestId)
NOOP(QAAutomationFrameworkComponent_SendScreenshot, P self, P data, int size, int width, int height, int stride, int format, int requestId)
NOOP(QAAutomationFrameworkComponent_SetFirstLoadTime, P self)
NOOP(QAAutomationFrameworkComponent_AddLogMsg, P self, P msg)
