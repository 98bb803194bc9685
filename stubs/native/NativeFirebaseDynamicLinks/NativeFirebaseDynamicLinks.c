/* Stand-in for the Firebase Dynamic Links SDK binding (NativeFirebaseDynamicLinks): builds the long link from its
   parameters; short links need the Dynamic Links server, so they end in the failure the C# side handles (no link);
   a link the host opens the app with is handed on as a pending link. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))
#define MAX_PAIRS 8

typedef void (*OnBuildNativeShortLinkCompleted)(const char *taskGuidString, void *nativeShortLink);

enum { ANDROID, IOS, GOOGLE_ANALYTICS, ITUNES_CONNECT_ANALYTICS, NAVIGATION_INFO, SOCIAL_META_TAG, OTHER_PLATFORM, GROUP_COUNT };

typedef struct { const char *keys[MAX_PAIRS]; char *values[MAX_PAIRS]; int count, applied; } Group;
typedef struct { Group *group; } GroupBuilder;
typedef struct { void *app; } DynamicLinks;
typedef struct {
	DynamicLinks *dynamicLinks;
	OnBuildNativeShortLinkCompleted onShortLinkCompleted;
	char *link, *domain, *built;
	Group groups[GROUP_COUNT];
} LinkBuilder;
typedef struct __attribute__((packed)) {
	char *link;
	uint64_t clickTimestamp;
	char *minimumAppVersion;
	int32_t matchType;
	char *exceptionMessage;
} PendingDynamicLink;

static void replace(char **field, const char *value) {
	free(*field);
	*field = value ? strdup(value) : NULL;
}

static void set(Group *group, const char *key, const char *value) {
	int i;
	for (i = 0; i < group->count; i++)
		if (strcmp(group->keys[i], key) == 0) { replace(&group->values[i], value); return; }
	if (group->count < MAX_PAIRS) {
		group->keys[group->count] = key;
		group->values[group->count++] = value ? strdup(value) : NULL;
	}
}

typedef struct { char *text; size_t length, capacity; } Buffer;

static void append(Buffer *buffer, const char *s, size_t n) {
	if (buffer->length + n + 1 > buffer->capacity) {
		buffer->capacity = (buffer->length + n + 1) * 2;
		buffer->text = (char *)realloc(buffer->text, buffer->capacity);
	}
	memcpy(buffer->text + buffer->length, s, n);
	buffer->length += n;
	buffer->text[buffer->length] = 0;
}

static void append_encoded(Buffer *buffer, const char *s) {
	static const char hex[] = "0123456789ABCDEF";
	for (; *s; s++) {
		unsigned char c = (unsigned char)*s;
		if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || strchr("-_.~", c))
			append(buffer, (const char *)&c, 1);
		else {
			char escaped[3] = { '%', hex[c >> 4], hex[c & 15] };
			append(buffer, escaped, 3);
		}
	}
}

static void append_pair(Buffer *buffer, const char *key, const char *value) {
	append(buffer, "&", 1);
	append(buffer, key, strlen(key));
	append(buffer, "=", 1);
	append_encoded(buffer, value);
}

/* FirebaseDynamicLinks */
EXPORT DynamicLinks *FirebaseDynamicLinks_Construct(void *nativeFirebaseApp) {
	DynamicLinks *links = (DynamicLinks *)malloc(sizeof(DynamicLinks));
	links->app = nativeFirebaseApp;
	return links;
}
EXPORT void FirebaseDynamicLinks_Destruct(DynamicLinks *self) { free(self); }
EXPORT DynamicLinks *FirebaseDynamicLinks_GetNativeInstance(DynamicLinks *self) { return self; }

/* Pending links: the host opens the app through a dynamic link (NativeHost_OpenDynamicLink); as the service would, the
   stand-in resolves it to its deep link (the "link" parameter of a long link, else the URL itself) and keeps it pending. */
#define MAX_PENDING 8
static PendingDynamicLink *pending[MAX_PENDING];
static int pendingCount;

static int hex_value(char c) { return c >= '0' && c <= '9' ? c - '0' : c >= 'a' && c <= 'f' ? c - 'a' + 10 : c >= 'A' && c <= 'F' ? c - 'A' + 10 : -1; }

static char *deep_link(const char *url) {
	const char *q = strchr(url, '?'), *p = q;
	while (p && (p = strstr(p + 1, "link=")) && p[-1] != '?' && p[-1] != '&');
	if (!p) return strdup(url);
	p += 5;
	char *out = (char *)malloc(strlen(p) + 1), *o = out;
	for (; *p && *p != '&'; p++) {
		if (*p == '%' && hex_value(p[1]) >= 0 && hex_value(p[2]) >= 0) { *o++ = (char)(hex_value(p[1]) * 16 + hex_value(p[2])); p += 2; }
		else *o++ = *p == '+' ? ' ' : *p;
	}
	*o = 0;
	return out;
}

EXPORT void NativeHost_OpenDynamicLink(const char *url) {
	if (!url || pendingCount == MAX_PENDING) return;
	PendingDynamicLink *link = (PendingDynamicLink *)calloc(1, sizeof(PendingDynamicLink));
	link->link = deep_link(url);
	pending[pendingCount++] = link;
}

EXPORT PendingDynamicLink *FirebaseDynamicLinksManager_GetPendingDynamicLink(void) {
	if (!pendingCount) return NULL;
	PendingDynamicLink *link = pending[0];
	memmove(pending, pending + 1, sizeof(pending[0]) * (size_t)--pendingCount);
	return link;
}
EXPORT void FirebaseDynamicLinksManager_DeletePendingDynamicLink(PendingDynamicLink *link) {
	if (!link) return;
	free(link->link);
	free(link->minimumAppVersion);
	free(link->exceptionMessage);
	free(link);
}

/* DynamicLinkBuilder */
EXPORT LinkBuilder *DynamicLinkBuilder_Construct(DynamicLinks *firebaseDynamicLinks, OnBuildNativeShortLinkCompleted callback) {
	LinkBuilder *builder = (LinkBuilder *)calloc(1, sizeof(LinkBuilder));
	builder->dynamicLinks = firebaseDynamicLinks;
	builder->onShortLinkCompleted = callback;
	return builder;
}
EXPORT void DynamicLinkBuilder_Destruct(LinkBuilder *self) {
	int g, i;
	for (g = 0; g < GROUP_COUNT; g++)
		for (i = 0; i < self->groups[g].count; i++) free(self->groups[g].values[i]);
	free(self->link);
	free(self->domain);
	free(self->built);
	free(self);
}
EXPORT LinkBuilder *DynamicLinkBuilder_GetNativeInstance(LinkBuilder *self) { return self; }
EXPORT void DynamicLinkBuilder_SetLink(LinkBuilder *self, const char *link) { replace(&self->link, link); }
EXPORT void DynamicLinkBuilder_SetDomain(LinkBuilder *self, const char *domain) { replace(&self->domain, domain); }

EXPORT const char *DynamicLinkBuilder_BuildNative(LinkBuilder *self) {
	Buffer buffer = { 0 };
	int g, i;
	if (!self->domain || !self->link) return NULL;
	if (!strstr(self->domain, "://")) append(&buffer, "https://", 8);
	append(&buffer, self->domain, strlen(self->domain));
	append(&buffer, "/?link=", 7);
	append_encoded(&buffer, self->link);
	for (g = 0; g < GROUP_COUNT; g++) {
		if (!self->groups[g].applied) continue;
		for (i = 0; i < self->groups[g].count; i++)
			if (self->groups[g].values[i]) append_pair(&buffer, self->groups[g].keys[i], self->groups[g].values[i]);
	}
	free(self->built);
	self->built = buffer.text;
	return self->built;
}

EXPORT void DynamicLinkBuilder_BuildNativeShortLink(LinkBuilder *self, const char *taskGuidString, int pathLength) {
	(void)pathLength;
	if (self->onShortLinkCompleted) self->onShortLinkCompleted(taskGuidString, NULL);
}

static Group *group_with(LinkBuilder *self, int index, const char *key, const char *value) {
	if (key) set(&self->groups[index], key, value);
	return &self->groups[index];
}
EXPORT Group *DynamicLinkBuilder_GetNativeAndroidBuilder(LinkBuilder *self, const char *packageName) { return group_with(self, ANDROID, "apn", packageName); }
EXPORT Group *DynamicLinkBuilder_GetNativeiOSBuilder(LinkBuilder *self, const char *bundleID) { return group_with(self, IOS, "ibi", bundleID); }
EXPORT Group *DynamicLinkBuilder_GetNativeGoogleAnalyticsBuilder(LinkBuilder *self) { return group_with(self, GOOGLE_ANALYTICS, NULL, NULL); }
EXPORT Group *DynamicLinkBuilder_GetNativeiTunesConnectAnalyticsBuilder(LinkBuilder *self) { return group_with(self, ITUNES_CONNECT_ANALYTICS, NULL, NULL); }
EXPORT Group *DynamicLinkBuilder_GetNativeNavigationInfoBuilder(LinkBuilder *self) { return group_with(self, NAVIGATION_INFO, NULL, NULL); }
EXPORT Group *DynamicLinkBuilder_GetNativeSocialMetaTagBuilder(LinkBuilder *self) { return group_with(self, SOCIAL_META_TAG, NULL, NULL); }
EXPORT Group *DynamicLinkBuilder_GetNativeOtherPlatformBuilder(LinkBuilder *self) { return group_with(self, OTHER_PLATFORM, NULL, NULL); }

/* Parameter builders: each writes into its group of the link builder; BuildNative adds the group to the link. */
#define GROUP_BUILDER(name) \
	EXPORT GroupBuilder *name##_Construct(Group *group) { GroupBuilder *b = (GroupBuilder *)malloc(sizeof(GroupBuilder)); b->group = group; return b; } \
	EXPORT void name##_Destruct(GroupBuilder *self) { free(self); } \
	EXPORT void name##_BuildNative(GroupBuilder *self, LinkBuilder *linkBuilder) { (void)linkBuilder; self->group->applied = 1; }
#define SETTER(name, setter, key) EXPORT void name##_##setter(GroupBuilder *self, const char *value) { set(self->group, key, value); }

GROUP_BUILDER(DynamicLinkAndroidParametersBuilder)
SETTER(DynamicLinkAndroidParametersBuilder, SetFallbackUrl, "afl")
EXPORT void DynamicLinkAndroidParametersBuilder_SetMinimumVersion(GroupBuilder *self, int minimumVersion) {
	char text[16];
	snprintf(text, sizeof text, "%d", minimumVersion);
	set(self->group, "amv", text);
}

GROUP_BUILDER(DynamicLinkiOSParametersBuilder)
SETTER(DynamicLinkiOSParametersBuilder, SetFallbackUrl, "ifl")
SETTER(DynamicLinkiOSParametersBuilder, SetCustomScheme, "ius")
SETTER(DynamicLinkiOSParametersBuilder, SetIPadFallbackUrl, "ipfl")
SETTER(DynamicLinkiOSParametersBuilder, SetIPadBundleId, "ipbi")
SETTER(DynamicLinkiOSParametersBuilder, SetAppStoreId, "isi")
SETTER(DynamicLinkiOSParametersBuilder, SetMinimumVersion, "imv")

GROUP_BUILDER(DynamicLinkGoogleAnalyticsParametersBuilder)
SETTER(DynamicLinkGoogleAnalyticsParametersBuilder, SetSource, "utm_source")
SETTER(DynamicLinkGoogleAnalyticsParametersBuilder, SetMedium, "utm_medium")
SETTER(DynamicLinkGoogleAnalyticsParametersBuilder, SetCampaign, "utm_campaign")
SETTER(DynamicLinkGoogleAnalyticsParametersBuilder, SetTerm, "utm_term")
SETTER(DynamicLinkGoogleAnalyticsParametersBuilder, SetContent, "utm_content")

GROUP_BUILDER(DynamicLinkiTunesConnectAnalyticsParametersBuilder)
SETTER(DynamicLinkiTunesConnectAnalyticsParametersBuilder, SetAffiliateToken, "at")
SETTER(DynamicLinkiTunesConnectAnalyticsParametersBuilder, SetCampaignToken, "ct")
SETTER(DynamicLinkiTunesConnectAnalyticsParametersBuilder, SetProviderToken, "pt")

GROUP_BUILDER(DynamicLinkNavigationInfoParametersBuilder)
EXPORT void DynamicLinkNavigationInfoParametersBuilder_SetForcedRedirectEnabled(GroupBuilder *self, uint8_t enabled) {
	set(self->group, "efr", enabled ? "1" : "0");
}

GROUP_BUILDER(DynamicLinkSocialMetaTagParametersBuilder)
SETTER(DynamicLinkSocialMetaTagParametersBuilder, SetTitle, "st")
SETTER(DynamicLinkSocialMetaTagParametersBuilder, SetDescription, "sd")
SETTER(DynamicLinkSocialMetaTagParametersBuilder, SetImageUrl, "si")

GROUP_BUILDER(DynamicLinkOtherPlatformParametersBuilder)
SETTER(DynamicLinkOtherPlatformParametersBuilder, SetFallbackUrl, "ofl")
