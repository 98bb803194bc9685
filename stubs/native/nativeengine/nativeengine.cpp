// Stand-in for the Ixtarex engine's native library (nativeengine): null driver, kept scene-graph and application state.
#include <cctype>
#include <cmath>
#include <cstdint>
#include <cstdio>
#include <cstdlib>
#include <cstring>
#include <ctime>
#include <deque>
#include <map>
#include <mutex>
#include <string>
#include <unordered_set>
#include <vector>
#include <sys/statvfs.h>
#include <sys/utsname.h>
#include <unistd.h>
#include "native_string.h"

typedef void *P;
typedef const char *S;
typedef uint8_t B;   // bool marshalled as UnmanagedType.U1
typedef int32_t W;   // bool with the default 4-byte marshalling
typedef uint32_t U;

#define API extern "C" __attribute__((visibility("default")))
#define NOP(n, ...) API void n(__VA_ARGS__) {}
#define RET(T, v, n, ...) API T n(__VA_ARGS__) { return (T)(v); }

// Strings handed back are read at once by the caller and never freed: keep the last few per thread.
static S keep(const std::string &s) {
	static thread_local std::string ring[16];
	static thread_local unsigned next;
	std::string &slot = ring[next++ % 16];
	slot = s;
	return slot.c_str();
}
static std::string str(S s) { return s ? s : ""; }

// ---------------------------------------------------------------------------------------------------------------
// Generic handle for components whose settings are only stored and read back.
struct Obj {
	float f[8] = {0, 0, 0, 0, 0, 0, 0, 0};
	int i[8] = {0, 0, 0, 0, 0, 0, 0, 0};
	float v[2][4] = {{0, 0, 0, 0}, {0, 0, 0, 0}};
};
#define O(s) ((Obj *)(s))
static Obj *newobj(float f0 = 0) { Obj *o = new Obj; o->f[0] = f0; return o; }
#define NEW(n, f0) API P n() { return newobj(f0); }
#define DEL(n) API void n(P s) { delete O(s); }
#define PROP_F(SET, GET, k) API void SET(P s, float v) { O(s)->f[k] = v; } API float GET(P s) { return O(s)->f[k]; }
#define PROP_I(T, SET, GET, k) API void SET(P s, T v) { O(s)->i[k] = (int)v; } API T GET(P s) { return (T)O(s)->i[k]; }
#define PROP_V(SET, GET, k, n) \
	API void SET(P s, const float *v) { memcpy(O(s)->v[k], v, (n) * sizeof(float)); } \
	API void GET(P s, float *r) { memcpy(r, O(s)->v[k], (n) * sizeof(float)); }

// ---------------------------------------------------------------------------------------------------------------
// MoreMarshal: native strings (common/native_string.h).
API P MoreMarshal_CreateNativeString(S data) { return native_string_create(data); }
API void MoreMarshal_DestroyNativeString(P h) { native_string_destroy((char *)h); }
API S MoreMarshal_NativeStringToString(P h) { return native_string_text((S)h); }
API int MoreMarshal_GetNativeStringByteCount(P h) { return native_string_byte_count((S)h); }
NOP(MoreMarshal_Destruct, P)

// ---------------------------------------------------------------------------------------------------------------
// Scene graph: a GameObject handle owns a scene node; world = parent world ∘ local (translation, rotation, scale).
struct V3 { float x, y, z; };
struct Q { float x, y, z, w; };
struct Node;
struct UserData {
	Node *node = nullptr;
	bool standalone = false;
	std::vector<int> layers;
	int cull = 0, usage = 0;
	uint32_t deferred = 0;
};
struct GO;
struct Node {
	Node *parent = nullptr;
	std::vector<Node *> children;
	V3 pos{0, 0, 0}, scl{1, 1, 1};
	Q rot{0, 0, 0, 1};
	UserData ud;
	GO *owner = nullptr;
};
struct GO {
	Node *node = nullptr;
	bool enabled = true, hasId = false;
	std::string id, name;
};

static std::mutex g_scene;
static std::unordered_set<Node *> g_nodes;
#define LOCK std::lock_guard<std::mutex> lock_(g_scene)

static V3 add(V3 a, V3 b) { return {a.x + b.x, a.y + b.y, a.z + b.z}; }
static V3 sub(V3 a, V3 b) { return {a.x - b.x, a.y - b.y, a.z - b.z}; }
static V3 mul(V3 a, V3 b) { return {a.x * b.x, a.y * b.y, a.z * b.z}; }
static float sdiv(float a, float b) { return b != 0 ? a / b : 0; }
static V3 div(V3 a, V3 b) { return {sdiv(a.x, b.x), sdiv(a.y, b.y), sdiv(a.z, b.z)}; }
static V3 cross(V3 a, V3 b) { return {a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x}; }
static Q qmul(Q a, Q b) {
	return {a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y, a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
	        a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z};
}
static Q qinv(Q q) {
	float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
	return n > 0 ? Q{-q.x / n, -q.y / n, -q.z / n, q.w / n} : Q{0, 0, 0, 1};
}
static V3 qrot(Q q, V3 v) {
	V3 u{q.x, q.y, q.z}, t = cross(u, v);
	t = {2 * t.x, 2 * t.y, 2 * t.z};
	V3 c = cross(u, t);
	return {v.x + q.w * t.x + c.x, v.y + q.w * t.y + c.y, v.z + q.w * t.z + c.z};
}

static Node *node_new() { Node *n = new Node; n->ud.node = n; g_nodes.insert(n); return n; }
static void node_unlink(Node *n) {
	if (n->parent) {
		auto &c = n->parent->children;
		for (size_t i = 0; i < c.size(); i++) if (c[i] == n) { c.erase(c.begin() + i); break; }
	}
	n->parent = nullptr;
}
static void node_link(Node *n, Node *parent) {
	node_unlink(n);
	for (Node *p = parent; p; p = p->parent) if (p == n) return;
	n->parent = parent;
	if (parent) parent->children.push_back(n);
}
static void node_delete(Node *n) {
	node_unlink(n);
	for (Node *c : n->children) c->parent = nullptr;
	g_nodes.erase(n);
	delete n;
}
static Node *N(P self) {
	GO *g = (GO *)self;
	if (!g->node) { g->node = node_new(); g->node->owner = g; }
	return g->node;
}
static V3 to_parent(const Node *n, V3 v) { return add(n->pos, qrot(n->rot, mul(n->scl, v))); }
static V3 from_parent(const Node *n, V3 v) { return div(qrot(qinv(n->rot), sub(v, n->pos)), n->scl); }
static V3 to_world(const Node *n, V3 v) { for (; n; n = n->parent) v = to_parent(n, v); return v; }
static V3 from_world(const Node *n, V3 v) { return n ? from_parent(n, from_world(n->parent, v)) : v; }
static Q world_rot(const Node *n) { Q q{0, 0, 0, 1}; for (; n; n = n->parent) q = qmul(n->rot, q); return q; }
static V3 world_scl(const Node *n) { V3 s{1, 1, 1}; for (; n; n = n->parent) s = mul(n->scl, s); return s; }

API P GameObject_Construct() { return new GO; }
API void GameObject_Destruct(P self) {
	LOCK;
	GO *g = (GO *)self;
	if (g->node && g->node->owner == g) node_delete(g->node);
	delete g;
}
API void GameObject_BindToNewSceneNode_private(P self, P world) { LOCK; N(self); }
API void GameObject_BindToExistingSceneNode_private(P self, P sceneNode, B keepChildren) {
	LOCK;
	GO *g = (GO *)self;
	Node *n = (Node *)sceneNode;
	if (!g_nodes.count(n) || n == g->node) { N(self); return; }
	if (g->node && g->node->owner == g) node_delete(g->node);
	if (!keepChildren) for (Node *c : std::vector<Node *>(n->children)) node_unlink(c);
	g->node = n;
	if (!n->owner) n->owner = g;
}
API void GameObject_OnParentChanged_private(P self, P newParent) {
	LOCK;
	node_link(N(self), newParent ? N(newParent) : nullptr);
}
API void GameObject_OnNameChanged_private(P self, S name) { ((GO *)self)->name = str(name); }
API S GameObject_GetNodeNameId(P self) { return ((GO *)self)->name.c_str(); }
API void GameObject_SetNodeId_private(P self, S uid) { GO *g = (GO *)self; g->hasId = uid != nullptr; g->id = str(uid); }
API S GameObject_GetNodeId_private(P self) { GO *g = (GO *)self; return g->hasId ? g->id.c_str() : nullptr; }
API void GameObject_SetEnabled_private(P self, B value) { ((GO *)self)->enabled = value; }
API B GameObject_IsEnabled_private(P self) { return ((GO *)self)->enabled; }
API P GameObject_GetSceneNodeUserData_private(P self) { LOCK; return &N(self)->ud; }
API void GameObject_SetSceneNodeUserData(P self, P userData) {
	LOCK;
	UserData *src = (UserData *)userData, &dst = N(self)->ud;
	if (src && src != &dst) { dst.layers = src->layers; dst.cull = src->cull; dst.usage = src->usage; dst.deferred = src->deferred; }
}
// The meshes are missing art: a material looked up on one is a blank material.
API P GameObject_GetColladaMaterial_private(P self, S name) { static char blank; return &blank; }
API B GameObject_SetColladaMaterial_private(P self, S name, P material) { return 0; }

API void GameObject_SetLocalPosition_private(P self, const V3 *v) { LOCK; N(self)->pos = *v; }
API void GameObject_GetLocalPosition_private(P self, V3 *r) { LOCK; *r = N(self)->pos; }
API void GameObject_SetLocalRotation_private(P self, const Q *v) { LOCK; N(self)->rot = *v; }
API void GameObject_GetLocalRotation_private(P self, Q *r) { LOCK; *r = N(self)->rot; }
API void GameObject_SetLocalScale_private(P self, const V3 *v) { LOCK; N(self)->scl = *v; }
API void GameObject_GetLocalScale_private(P self, V3 *r) { LOCK; *r = N(self)->scl; }
API void GameObject_SetWorldPosition_private(P self, const V3 *v) { LOCK; Node *n = N(self); n->pos = from_world(n->parent, *v); }
API void GameObject_GetWorldPosition_private(P self, V3 *r) { LOCK; *r = to_world(N(self), V3{0, 0, 0}); }
API void GameObject_SetWorldRotation_private(P self, const Q *v) { LOCK; Node *n = N(self); n->rot = qmul(qinv(world_rot(n->parent)), *v); }
API void GameObject_GetWorldRotation_private(P self, Q *r) { LOCK; *r = world_rot(N(self)); }
API void GameObject_SetWorldScale_private(P self, const V3 *v) { LOCK; Node *n = N(self); n->scl = div(*v, world_scl(n->parent)); }
API void GameObject_GetWorldScale_private(P self, V3 *r) { LOCK; *r = world_scl(N(self)); }
API void GameObject_ObjectToWorld(P self, const V3 *v, V3 *r) { LOCK; *r = to_world(N(self), *v); }
API void GameObject_WorldToObject(P self, const V3 *v, V3 *r) { LOCK; *r = from_world(N(self), *v); }
API void GameObject_RotateObjectToWorld(P self, const V3 *v, V3 *r) { LOCK; *r = qrot(world_rot(N(self)), *v); }
API void GameObject_RotateWorldToObject(P self, const V3 *v, V3 *r) { LOCK; *r = qrot(qinv(world_rot(N(self))), *v); }
API void GameObject_ObjectToWorld_private(P self, V3 *v, int count) { LOCK; Node *n = N(self); for (int i = 0; i < count; i++) v[i] = to_world(n, v[i]); }
API void GameObject_WorldToObject_private(P self, V3 *v, int count) { LOCK; Node *n = N(self); for (int i = 0; i < count; i++) v[i] = from_world(n, v[i]); }
API void GameObject_RotateObjectToWorld_private(P self, V3 *v, int count) { LOCK; Q q = world_rot(N(self)); for (int i = 0; i < count; i++) v[i] = qrot(q, v[i]); }

// Matrix4: 16 floats, column-major, translation in elements 12..14.
static void mat_of(const Node *n, float *m) {
	V3 c[3] = {qrot(n->rot, {n->scl.x, 0, 0}), qrot(n->rot, {0, n->scl.y, 0}), qrot(n->rot, {0, 0, n->scl.z})};
	for (int i = 0; i < 3; i++) { m[i * 4] = c[i].x; m[i * 4 + 1] = c[i].y; m[i * 4 + 2] = c[i].z; m[i * 4 + 3] = 0; }
	m[12] = n->pos.x; m[13] = n->pos.y; m[14] = n->pos.z; m[15] = 1;
}
static void mat_mul(const float *a, const float *b, float *r) {
	float t[16];
	for (int c = 0; c < 4; c++)
		for (int row = 0; row < 4; row++) {
			float s = 0;
			for (int k = 0; k < 4; k++) s += a[k * 4 + row] * b[c * 4 + k];
			t[c * 4 + row] = s;
		}
	memcpy(r, t, sizeof t);
}
static void mat_identity(float *m) { memset(m, 0, 16 * sizeof(float)); m[0] = m[5] = m[10] = m[15] = 1; }
API void GameObject_GetRelativeTransformation_private(P self, float *out, P rootObject) {
	LOCK;
	Node *root = rootObject ? N(rootObject) : nullptr;
	float l[16];
	mat_identity(out);
	for (Node *n = N(self); n && n != root; n = n->parent) { mat_of(n, l); mat_mul(l, out, out); }
}
API void GameObject_SetTransforms(P *goList, const float *m, int count) {
	LOCK;
	for (int i = 0; i < count; i++, m += 16) {
		Node *n = N(goList[i]);
		V3 c[3], s;
		for (int k = 0; k < 3; k++) c[k] = {m[k * 4], m[k * 4 + 1], m[k * 4 + 2]};
		s = {std::sqrt(c[0].x * c[0].x + c[0].y * c[0].y + c[0].z * c[0].z), std::sqrt(c[1].x * c[1].x + c[1].y * c[1].y + c[1].z * c[1].z),
		     std::sqrt(c[2].x * c[2].x + c[2].y * c[2].y + c[2].z * c[2].z)};
		float r[3][3];
		for (int k = 0; k < 3; k++) { float l = k == 0 ? s.x : k == 1 ? s.y : s.z; r[k][0] = sdiv(c[k].x, l); r[k][1] = sdiv(c[k].y, l); r[k][2] = sdiv(c[k].z, l); }
		// r[col][row]: rotation matrix to quaternion
		float tr = r[0][0] + r[1][1] + r[2][2];
		Q q;
		if (tr > 0) { float w = std::sqrt(1 + tr) * 2; q = {(r[1][2] - r[2][1]) / w, (r[2][0] - r[0][2]) / w, (r[0][1] - r[1][0]) / w, w / 4}; }
		else if (r[0][0] > r[1][1] && r[0][0] > r[2][2]) { float w = std::sqrt(1 + r[0][0] - r[1][1] - r[2][2]) * 2; q = {w / 4, (r[1][0] + r[0][1]) / w, (r[2][0] + r[0][2]) / w, (r[1][2] - r[2][1]) / w}; }
		else if (r[1][1] > r[2][2]) { float w = std::sqrt(1 + r[1][1] - r[0][0] - r[2][2]) * 2; q = {(r[1][0] + r[0][1]) / w, w / 4, (r[2][1] + r[1][2]) / w, (r[2][0] - r[0][2]) / w}; }
		else { float w = std::sqrt(1 + r[2][2] - r[0][0] - r[1][1]) * 2; q = {(r[2][0] + r[0][2]) / w, (r[2][1] + r[1][2]) / w, w / 4, (r[0][1] - r[1][0]) / w}; }
		n->pos = from_world(n->parent, {m[12], m[13], m[14]});
		n->rot = qmul(qinv(world_rot(n->parent)), q);
		n->scl = div(s, world_scl(n->parent));
	}
}

// SceneNodeUserData: render layers and flags of a node (or standalone, when constructed from C#).
#define UD(s) ((UserData *)(s))
API P SceneNodeUserData_Construct(P sceneNode) {
	LOCK;
	UserData *u = new UserData;
	u->standalone = true;
	u->node = g_nodes.count((Node *)sceneNode) ? (Node *)sceneNode : nullptr;
	return u;
}
API void SceneNodeUserData_Destruct(P self) { if (UD(self)->standalone) delete UD(self); }
API P SceneNodeUserData_Get(P self) { return UD(self)->node; }
API int SceneNodeUserData_GetLayerCount(P self) { LOCK; return (int)UD(self)->layers.size(); }
API int SceneNodeUserData_GetLayer(P self, int i) { LOCK; auto &l = UD(self)->layers; return i >= 0 && i < (int)l.size() ? l[i] : 0; }
API B SceneNodeUserData_HasLayer(P self, int layer) { LOCK; for (int l : UD(self)->layers) if (l == layer) return 1; return 0; }
API B SceneNodeUserData_AddLayer(P self, int layer) {
	LOCK;
	auto &l = UD(self)->layers;
	for (int x : l) if (x == layer) return 0;
	l.push_back(layer);
	return 1;
}
API void SceneNodeUserData_RemoveLayer(P self, int layer) {
	LOCK;
	auto &l = UD(self)->layers;
	for (size_t i = 0; i < l.size(); i++) if (l[i] == layer) { l.erase(l.begin() + i); return; }
}
API B SceneNodeUserData_SetLayer(P self, int i, int layer) {
	LOCK;
	auto &l = UD(self)->layers;
	if (i < 0 || i > (int)l.size()) return 0;
	if (i == (int)l.size()) l.push_back(layer); else l[i] = layer;
	return 1;
}
API void SceneNodeUserData_ClearLayers(P self) { LOCK; UD(self)->layers.clear(); }
API void SceneNodeUserData_CopyLayers(P self, P handle) { LOCK; if (handle && handle != self) UD(self)->layers = UD(handle)->layers; }
API void SceneNodeUserData_SetCullMode(P self, int v) { UD(self)->cull = v; }
API int SceneNodeUserData_GetCullMode(P self) { return UD(self)->cull; }
API void SceneNodeUserData_SetUsageType(P self, int v) { UD(self)->usage = v; }
API int SceneNodeUserData_GetUsageType(P self) { return UD(self)->usage; }
RET(B, 0, SceneNodeUserData_HasPvs, P)
API void SceneNodeUserData_SetDeferred(P self, int part, B v) {
	if (part < 0 || part > 31) return;
	if (v) UD(self)->deferred |= 1u << part; else UD(self)->deferred &= ~(1u << part);
}
API B SceneNodeUserData_GetDeferred(P self, int part) { return part >= 0 && part < 32 && (UD(self)->deferred >> part & 1); }

// ---------------------------------------------------------------------------------------------------------------
// GameApplication: the 9 host callbacks, application state, and the host's entry points (NativeHost_*).
typedef void (*Callback)();
typedef B (*UpdateWorldsFn)(double frameTime, double dt);
struct FrameStats { float FPS; };           // layout of the C# FrameStats
struct SceneStats { int NodeCount; };       // layout of the C# Profiler.SceneStats
struct App {
	Callback updateAppState;
	UpdateWorldsFn updateWorlds;
	Callback events[7];
	Callback signalTask = nullptr;
	P activeWorld = nullptr;
	int playMode = 0, frameCounter = 0;
	float framerateLimit = 0;
};
static App *g_app;
static bool g_quit;
static std::mutex g_props;
static std::map<std::string, std::string> g_properties, g_preferences, g_secure;

API P GameApplication_Construct(Callback updateAppState, UpdateWorldsFn updateWorlds, Callback minimized, Callback resumed, Callback focusLost,
                                Callback focusGained, Callback willCreateSurface, Callback surfaceCreated, Callback audioDeviceChanged) {
	App *a = new App{updateAppState, updateWorlds, {minimized, resumed, focusLost, focusGained, willCreateSurface, surfaceCreated, audioDeviceChanged}};
	g_app = a;
	g_quit = false;
	return a;
}
API void GameApplication_Destruct(P self) { if (g_app == self) g_app = nullptr; delete (App *)self; }
API B NativeHost_Tick(double frameTime, double dt) {
	App *a = g_app;
	if (!a) return 0;
	a->updateAppState();
	B ok = a->updateWorlds(frameTime, dt);
	if (g_app == a) a->frameCounter++;
	return ok;
}
// Touch screen: the host hands touches in at screen pixels; the engine's InputManager takes them at its next update.
struct Touch { int type; uint64_t id; float x, y; int64_t ms; };
static std::deque<Touch> g_touches;
static std::mutex g_touchLock;
API int64_t PlatformInfo_GetTimeMS();
API void NativeHost_Touch(int type, uint64_t id, float x, float y) {
	std::lock_guard<std::mutex> l(g_touchLock);
	g_touches.push_back({type, id, x, y, PlatformInfo_GetTimeMS()});
}
API B InputManager_PollTouch(int *type, uint64_t *id, float *x, float *y, int64_t *ms) {
	std::lock_guard<std::mutex> l(g_touchLock);
	if (g_touches.empty()) return 0;
	Touch t = g_touches.front();
	g_touches.pop_front();
	*type = t.type; *id = t.id; *x = t.x; *y = t.y; *ms = t.ms;
	return 1;
}
API void NativeHost_AppEvent(int which) { if (g_app && which >= 0 && which < 7) g_app->events[which](); }
API B NativeHost_QuitRequested() { return g_quit; }

#define APP(s) ((App *)(s))
API void GameApplication_SetActiveWorld(P self, P world) { APP(self)->activeWorld = world; }
API P GameApplication_GetActiveWorld(P self) { return APP(self)->activeWorld; }
API void GameApplication_SetPlayMode_private(P self, int v) { APP(self)->playMode = v; }
API int GameApplication_GetPlayMode(P self) { return APP(self)->playMode; }
API void GameApplication_SetFramerateLimit(P self, float v) { APP(self)->framerateLimit = v; }
API float GameApplication_GetFramerateLimit(P self) { return APP(self)->framerateLimit; }
API int GameApplication_GetFrameCounter(P self) { return APP(self)->frameCounter; }
API void GameApplication_SetSignalTask_private(P self, Callback cb) { APP(self)->signalTask = cb; }
API int GameApplication_GetPropertyInt(S key, S name, int def) {
	std::lock_guard<std::mutex> l(g_props);
	auto it = g_properties.find(str(key) + '\n' + str(name));
	return it == g_properties.end() ? def : atoi(it->second.c_str());
}
API void GameApplication_SetPropertyInt(S key, S name, int v) { std::lock_guard<std::mutex> l(g_props); g_properties[str(key) + '\n' + str(name)] = std::to_string(v); }
API FrameStats GameApplication_SwapBuffers(P self) { return {60}; }
API FrameStats GameApplication_GetFrameStats(P self) { return {60}; }
API SceneStats GameApplication_UpdateSceneStats(P self) { return {0}; }
RET(B, 1, GameApplication_IsNullDriver, P)
RET(B, 0, GameApplication_GetRenderThreadEnabled)
NOP(GameApplication_SetRenderThreadEnabled, B)
RET(B, 0, GameApplication_ConsumeNativeTasks, P, double)
RET(B, 0, GameApplication_ConsumeNativeTasks0, P)
RET(B, 0, GameApplication_CanConsumeNativeTasks, P)
RET(S, "Linux", GameApplication_GetCurrentPlatform, P)
RET(int, 6, GameApplication_GetPlatformId, P)   // PlatformId.Linux
RET(S, "1080x1920", GameApplication_GetRenderResolution, P)
API P GameApplication_CreateAutoReleasePool() { static char pool; return &pool; }
NOP(GameApplication_ReleaseAutoReleasePool, P)
NOP(GameApplication_Destroy_private, P)
NOP(GameApplication_SetDenormalFlushToZero)
NOP(GameApplication_BeginRenderFrame, P)
NOP(GameApplication_EndRenderFrame, P)
NOP(GameApplication_LimitFramerate, P, double)
NOP(GameApplication_GrabGraphicsContext, P)
NOP(GameApplication_ReleaseGraphicsContext, P)
NOP(GameApplication_LoadingThreadPoolInitialization_private)
NOP(GameApplication_LoadingThreadPoolTermination_private)
NOP(GameApplication_AddSystem_private, P, P)
NOP(GameApplication_RemoveSystem_private, P, P)
NOP(GameApplication_SetScreenScale, P, float)
NOP(GameApplication_SetVsync, P, B)
NOP(GameApplication_SetMinNumGlitchCPUThreads, P, int)
NOP(GameApplication_RemoveUnusedGlitchResources_private, P, U)
NOP(GameApplication_UpdateScreenCaptureGlobalParameter, P, P)

// ---------------------------------------------------------------------------------------------------------------
// AppPreferences and SecureStorage: in-memory key/value stores.
static bool kv_get(std::map<std::string, std::string> &m, S key, std::string &out) {
	std::lock_guard<std::mutex> l(g_props);
	auto it = m.find(str(key));
	if (it == m.end()) return false;
	out = it->second;
	return true;
}
static void kv_set(std::map<std::string, std::string> &m, S key, const std::string &v) { std::lock_guard<std::mutex> l(g_props); m[str(key)] = v; }
API B AppPreferences_PreferenceExists(S key) { std::string v; return kv_get(g_preferences, key, v); }
API S AppPreferences_GetPreferenceAsString(S key, S def) { std::string v; return kv_get(g_preferences, key, v) ? keep(v) : def ? keep(def) : nullptr; }
API int AppPreferences_GetPreferenceAsInt(S key, int def) { std::string v; return kv_get(g_preferences, key, v) ? atoi(v.c_str()) : def; }
API float AppPreferences_GetPreferenceAsFloat(S key, float def) { std::string v; return kv_get(g_preferences, key, v) ? strtof(v.c_str(), nullptr) : def; }
API B AppPreferences_GetPreferenceAsBool(S key, B def) { std::string v; return kv_get(g_preferences, key, v) ? atoi(v.c_str()) != 0 : def; }
API void AppPreferences_SetPreference(S key, B v) { kv_set(g_preferences, key, v ? "1" : "0"); }
API void AppPreferences_SetPreference0(S key, int v) { kv_set(g_preferences, key, std::to_string(v)); }
API void AppPreferences_SetPreference1(S key, float v) { char b[32]; snprintf(b, sizeof b, "%.9g", v); kv_set(g_preferences, key, b); }
API void AppPreferences_SetPreference2(S key, S v) { kv_set(g_preferences, key, str(v)); }
NOP(AppPreferences_Destruct, P)
API int SecureStorage_SaveValue(S key, S value) { kv_set(g_secure, key, str(value)); return 0; }
API S SecureStorage_GetValue_private(S key) { std::string v; return kv_get(g_secure, key, v) ? keep(v) : nullptr; }
API int SecureStorage_DeleteValue(S key) { std::lock_guard<std::mutex> l(g_props); g_secure.erase(str(key)); return 0; }
NOP(SecureStorage_Destruct, P)

// ---------------------------------------------------------------------------------------------------------------
// PlatformInfo: a Linux desktop with a portrait 1080x1920 screen; the *_private strings are native strings.
#define NSTR(n, v) API P n() { return native_string_create(v); }
static const int kScreenW = 1080, kScreenH = 1920, kDpi = 420;
API int PlatformInfo_GetCurrentPlatform() { return 6; }
API int PlatformInfo_GetCurrentOrientation() { return 1; }
API void PlatformInfo_Exit() { g_quit = true; }
RET(int, kScreenW, PlatformInfo_GetScreenPixelWidth)
RET(int, kScreenH, PlatformInfo_GetScreenPixelHeight)
RET(float, kScreenW, PlatformInfo_GetDeviceWidth)
RET(float, kScreenH, PlatformInfo_GetDeviceHeight)
RET(float, (float)kScreenW / kDpi, PlatformInfo_GetScreenInchWidth)
RET(float, (float)kScreenH / kDpi, PlatformInfo_GetScreenInchHeight)
RET(int, kDpi, PlatformInfo_GetDensityDpi)
RET(float, 1, PlatformInfo_GetScreenScale)
RET(int, sysconf(_SC_NPROCESSORS_ONLN), PlatformInfo_GetDeviceCores)
RET(float, 0, PlatformInfo_GetDeviceCPUFMax)
RET(float, 0, PlatformInfo_GetDeviceGPUMaxFreq)
RET(int, 0, PlatformInfo_GetGraphicsFeatureLevel)
RET(uint64_t, (uint64_t)sysconf(_SC_PHYS_PAGES) * sysconf(_SC_PAGESIZE), PlatformInfo_GetPhysicalMemory)
RET(uint64_t, (uint64_t)sysconf(_SC_PHYS_PAGES) * sysconf(_SC_PAGESIZE), PlatformInfo_GetVirtualMemory)
API int64_t PlatformInfo_GetTimeMS() { timespec t; clock_gettime(CLOCK_MONOTONIC, &t); return (int64_t)t.tv_sec * 1000 + t.tv_nsec / 1000000; }
RET(B, 0, PlatformInfo_IsDevelopment)
RET(B, 0, PlatformInfo_IsDeviceSupportASTC)
RET(B, 1, PlatformInfo_GetIdfaOptout)
RET(B, 0, PlatformInfo_GetSafeAreaInsets_private, P)
RET(S, "Linux", PlatformInfo_GetDeviceName)
RET(S, "en-US", PlatformInfo_GetDeviceRegion)
RET(S, "desktop", PlatformInfo_GetDeviceType)
RET(S, "", PlatformInfo_GetAndroidID)
RET(S, "", PlatformInfo_GetHDIDFV)
RET(S, "", PlatformInfo_GetSerial)
RET(P, 0, PlatformInfo_GetAndroidJavaVM)
RET(P, 0, PlatformInfo_GetAndroidMainActivity)
NSTR(PlatformInfo_GetAllTalrolinInfo_private, "")
NSTR(PlatformInfo_GetDeviceArchitecture_private, "x86_64")
NSTR(PlatformInfo_GetDeviceBuildDevice_private, "linux")
NSTR(PlatformInfo_GetDeviceBuildProduct_private, "linux")
NSTR(PlatformInfo_GetDeviceChipset_private, "")
NSTR(PlatformInfo_GetDeviceGPU_private, "null")
NSTR(PlatformInfo_GetDeviceMicroArch_private, "")
NSTR(PlatformInfo_GetDeviceModel_private, "Linux")
NSTR(PlatformInfo_GetDeviceSoc_private, "")
NSTR(PlatformInfo_GetIdfa_private, "")
NSTR(PlatformInfo_GetIdfv_private, "")
NSTR(PlatformInfo_GetMacAddress_private, "")
NSTR(PlatformInfo_GetManufacturer_private, "")
API P PlatformInfo_GetDeviceUserFolder_private() { return native_string_create(getenv("HOME")); }
API P PlatformInfo_GetFirmware_private() { utsname u; return native_string_create(uname(&u) == 0 ? u.release : ""); }
API B PlatformInfo_GetDiskSpaceByPath_private(uint64_t *total, uint64_t *available, S path) {
	struct statvfs s;
	if (!path || statvfs(path, &s) != 0) return 0;
	*total = (uint64_t)s.f_blocks * s.f_frsize;
	*available = (uint64_t)s.f_bavail * s.f_frsize;
	return 1;
}
API void PlatformInfo_GetDiskSpaceInfo_private(uint64_t *total, uint64_t *available) {
	if (!PlatformInfo_GetDiskSpaceByPath_private(total, available, ".")) *total = *available = 0;
}
API S PlatformInfo_PopulateURLParameters_private(S url) { return keep(str(url)); }
NOP(PlatformInfo_Destruct, P)
NOP(PlatformInfo_KeepScreenOn, B)
NOP(PlatformInfo_Minimize)
NOP(PlatformInfo_SetRenderScaleFactor, float)
NOP(PlatformInfo_StartProcess, S, S, B)

// ---------------------------------------------------------------------------------------------------------------
// Small systems.
NEW(LocalizationComponent_Construct, 0)
DEL(LocalizationComponent_Destruct)
RET(S, "en", LocalizationComponent_GetDeviceLanguageName, P)

NEW(FileMover_Construct, 0)
DEL(FileMover_Destruct)
API void FileMover_Move(S from, S to) { if (from && to) rename(from, to); }

NEW(ColladaManager_Construct, 0)
DEL(ColladaManager_Destruct)
RET(P, 0, ColladaManager_GetDatabase, P, S, P)
RET(P, 0, ColladaManager_GetDatabase0, P, S)
API B ColladaManager_IsCacheActivated(P s) { return O(s)->i[0]; }
API void ColladaManager_KeepInCache(P s, B keep) { O(s)->i[0] = keep; }
NOP(ColladaManager_ReleaseAllDatabases, P)
NOP(ColladaManager_ReleaseAllDatabases0, P, B)
NOP(ColladaManager_ReleaseDatabase, P, S)
NOP(ColladaManager_ReleaseDatabase0, P, S, B)

static std::vector<std::string> g_shaderDefines;
static std::string g_feedbackEffect;
static W g_needVertexColor1;
NEW(ColladaFactory_Construct, 0)
DEL(ColladaFactory_Destruct)
API void ColladaFactory_AddShaderDefine(S d) { LOCK; g_shaderDefines.push_back(str(d)); }
NOP(ColladaFactory_AddShaderDefine0, S, S)
API void ColladaFactory_RemoveShaderDefine(S d) {
	LOCK;
	for (size_t i = 0; i < g_shaderDefines.size(); i++) if (g_shaderDefines[i] == str(d)) { g_shaderDefines.erase(g_shaderDefines.begin() + i); return; }
}
API W ColladaFactory_FindShaderDefine(S d) { LOCK; for (auto &x : g_shaderDefines) if (x == str(d)) return 1; return 0; }
API int ColladaFactory_GetShaderDefinesCount() { LOCK; return (int)g_shaderDefines.size(); }
API S ColladaFactory_GetShaderDefine(int i) { LOCK; return i >= 0 && i < (int)g_shaderDefines.size() ? keep(g_shaderDefines[i]) : nullptr; }
API void ColladaFactory_SetCustomHardwareTransformFeedbackeffect(S f) { LOCK; g_feedbackEffect = str(f); }
API S ColladaFactory_GetCustomHardwareTransformFeedbackeffect() { LOCK; return keep(g_feedbackEffect); }
API void ColladaFactory_SetNeedVertexColor1Stream(W v) { g_needVertexColor1 = v; }
API W ColladaFactory_GetNeedVertexColor1Stream() { return g_needVertexColor1; }
PROP_I(W, ColladaFactory_SetCreateCustomRootSceneNode, ColladaFactory_GetCreateCustomRootSceneNode, 0)
NOP(ColladaFactory_AddBatchedMesh, S)
NOP(ColladaFactory_ClearBatchedColladaDb)

// DrawDebug: nothing is drawn.
NOP(DrawDebug_Destruct, P)
NOP(DrawDebug_SwapAndClear)
NOP(DrawDebug_DrawAABB_private, P, P, P, double)
NOP(DrawDebug_DrawArrow_private, P, P, P, double)
NOP(DrawDebug_DrawCircle_private, P, float, P, double)
NOP(DrawDebug_DrawLine_private, P, P, double)
NOP(DrawDebug_DrawLine_private0, P, P, P, double)
NOP(DrawDebug_DrawLine_private1, P, P, float, P, double)
NOP(DrawDebug_DrawPoint_private, P, P, double)
NOP(DrawDebug_DrawPoly_private, P, P, P, P, P, B, double)

// ---------------------------------------------------------------------------------------------------------------
// CameraComponent: settings kept; matrices are identity, projections answer zero.
// f: 0 fov, 1 near, 2 far, 3 aspect, 4 magnification, 5 target aspect; i: 0 fov mode, 1 clear, 2 orthogonal; v0 projection offset
API P CameraComponent_Construct() {
	Obj *o = newobj(0.785398f);
	o->f[1] = 1; o->f[2] = 10000; o->f[3] = (float)kScreenW / kScreenH; o->f[4] = 1; o->f[5] = o->f[3];
	o->i[1] = 1;
	return o;
}
PROP_F(CameraComponent_SetFOV_private, CameraComponent_GetFOV_private, 0)
PROP_F(CameraComponent_SetNear_private, CameraComponent_GetNear_private, 1)
PROP_F(CameraComponent_SetFar_private, CameraComponent_GetFar_private, 2)
PROP_F(CameraComponent_SetAspectRatio, CameraComponent_GetAspectRatio, 3)
PROP_F(CameraComponent_SetMagnification_private, CameraComponent_GetMagnification_private, 4)
PROP_F(CameraComponent_SetTargetAspectRatio, CameraComponent_GetTargetAspectRatio, 5)
PROP_I(int, CameraComponent_SetFOVMode, CameraComponent_GetFOVMode, 0)
API void CameraComponent_SetClear(P s, B v) { O(s)->i[1] = v; }
API B CameraComponent_GetClear(P s) { return O(s)->i[1] != 0; }
API void CameraComponent_SetIsOrthogonal(P s, B v) { O(s)->i[2] = v; }
API B CameraComponent_GetIsOrthogonal(P s) { return O(s)->i[2] != 0; }
PROP_V(CameraComponent_SetProjectionOffset_private, CameraComponent_GetProjectionOffset_private, 0, 2)
API float CameraComponent_GetActualFOVY_private(P s) { return O(s)->f[0]; }
API P CameraComponent_GetFrustumCoord_private(P s) { static float corners[8 * 3]; return corners; }
#define MAT_ID(n) API void n(P s, float *r) { mat_identity(r); }
MAT_ID(CameraComponent_GetProjection)
MAT_ID(CameraComponent_GetProjectionInverse)
MAT_ID(CameraComponent_GetView)
MAT_ID(CameraComponent_GetViewProjection)
MAT_ID(CameraComponent_GetViewProjectionInverse)
NOP(CameraComponent_GetClearColor, P, P)
NOP(CameraComponent_SetClearColor, P, P)
NOP(CameraComponent_GetFrontVector, P, P)
NOP(CameraComponent_GetRightVector, P, P)
NOP(CameraComponent_GetUpVector, P, P)
NOP(CameraComponent_ApplyTransform, P, int)
NOP(CameraComponent_ApplyTransform_private, P, int, P)
NOP(CameraComponent_OnBeforeRender_private, P)
NOP(CameraComponent_RecalculateMatrices, P)
NOP(CameraComponent_ViewToWorld, P, P, P)
NOP(CameraComponent_WorldToView, P, P, P)
NOP(CameraComponent_WorldToScreen, P, P, P, P)
NOP(CameraComponent_WorldToScreenRatio, P, P, P)
NOP(CameraComponent_WorldToScreenRatio1, P, P, P, P)
RET(B, 0, CameraComponent_WorldToScreen0, P, P, P, P)
RET(B, 0, CameraComponent_WorldToScreenRatio0, P, P, P)
RET(B, 1, CameraComponent_IsInFrustumCone, P, P)
RET(float, 0, CameraComponent_GetFrustumWidth, P, P)
RET(P, 0, CameraComponent_GetRenderCameraSceneNode_private, P)

// ---------------------------------------------------------------------------------------------------------------
// Animation: no clips, no variables; play settings kept. f: 0 time scale, 1 time (s), 2 transition length; i: 0 clip, 1 loop, 2 interpolation,
// 3 a play started (at creation, activation, a clip set or a rewind to 0)
#define CLIPS(C)                                                                                  \
	API P C##_Construct() { Obj *o = newobj(1); o->i[0] = -1; o->i[3] = 1; return o; }             \
	RET(int, 0, C##_GetClipCount, P) RET(float, 0, C##_GetClipEndTime, P, int)                    \
	RET(int, -1, C##_GetClipIndex, P, S) RET(float, 0, C##_GetClipLength, P, int)                 \
	RET(S, "", C##_GetClipName, P, int) RET(float, 0, C##_GetClipStartTime, P, int)               \
	RET(float, 0, C##_GetCurrentClipLength, P) RET(float, 0, C##_GetTimeMSMin, P)                 \
	RET(B, 0, C##_HasAnimationTrackOfType, P, int)                                                 \
	API void C##_SetCurrentClip_private(P s, int v) { O(s)->i[0] = v; O(s)->i[3] = 1; }            \
	API int C##_GetCurrentClip_private(P s) { return O(s)->i[0]; }                                 \
	PROP_F(C##_SetTimeScale, C##_GetTimeScale, 0)                                                  \
	API void C##_SetTime(P s, float v) { O(s)->f[1] = v; if (v == 0) O(s)->i[3] = 1; }             \
	API float C##_GetTime(P s) { return O(s)->f[1]; }                                              \
	API void C##_SetTimeMS(P s, float v) { C##_SetTime(s, v / 1000); }                             \
	API float C##_GetTimeMS(P s) { return O(s)->f[1] * 1000; }                                     \
	API void C##_Activate_private(P s) { O(s)->i[3] = 1; }                                         \
	NOP(C##_Deactivate_private, P)
CLIPS(AnimationBinderComponent)
CLIPS(EmbeddedAnimatorComponent)
PROP_I(B, AnimationBinderComponent_SetLoop_private, AnimationBinderComponent_GetLoop_private, 1)
RET(B, 0, AnimationBinderComponent_WillReachEndAnimation, P, float)
NOP(AnimationBinderComponent_BindAnimationToNode_private, P, P, P, B, P)
NOP(AnimationBinderComponent_DisableAnimationFilter, P)
NOP(AnimationBinderComponent_EnableAnimationFilter, P)
NOP(AnimationBinderComponent_ResetAnimationFilter, P)
NOP(AnimationBinderComponent_SetAnimationDictionary_private, P, P)
NOP(AnimationBinderComponent_SetAnimationFilter, P, P, B, B, B, B)
PROP_I(B, EmbeddedAnimatorComponent_SetLoop, EmbeddedAnimatorComponent_GetLoop, 1)
PROP_I(int, EmbeddedAnimatorComponent_SetInterpolationMode, EmbeddedAnimatorComponent_GetInterpolationMode, 2)
PROP_F(EmbeddedAnimatorComponent_SetTransitionLength, EmbeddedAnimatorComponent_GetTransitionLength, 2)
NOP(EmbeddedAnimatorComponent_BindTo_private, P, P, P)
NOP(EmbeddedAnimatorComponent_FakeUpdate, P, float)

// The art's clips are absent: every clip is blank, of length 0, with the events the game's handlers wait on inside a
// clip at its start. A play raises them at the animator's next update, then the clip's end unless it loops.
typedef void (*AnimatorEventFn)(P self, S name);
static AnimatorEventFn g_animatorEvent;
API void BaseAnimatorComponent_SetEventHandler_private(AnimatorEventFn fn) { g_animatorEvent = fn; }
static const S kBlankClipEvents[] = {"RevealButton", "StartImpactFX", "join", "start_vfx"};
API void EmbeddedAnimatorComponent_UpdateBlending(P s, float dt) {
	Obj *o = O(s);
	if (!o->i[3] || !g_animatorEvent) return;
	o->i[3] = 0;
	for (S name : kBlankClipEvents) g_animatorEvent(s, name);
	if (!o->i[1]) g_animatorEvent(s, "clipEnd");
}

NEW(AnimatorComponent_Construct, 1)
PROP_F(AnimatorComponent_SetGlobalTimeScale_private, AnimatorComponent_GetGlobalTimeScale_private, 0)
NOP(AnimatorComponent_EnableRetargetingFeature, B)
RET(B, 0, AnimatorComponent_IsDatabaseWatcherSupported)
RET(B, 0, AnimatorComponent_IsRetargetingFeatureAvailable)
NOP(AnimatorComponent_OpenGlitchAGE, S)
NOP(AnimatorComponent_OpenGlitchAGE0, S, S)
NOP(AnimatorComponent_CreateRootContext_private, P, S, P, P, P)
RET(int, -1, AnimatorComponent_GetRootContextIdx, P, S)
RET(U, 0, AnimatorComponent_GetAnimationDictionaryCount, P)
RET(U, 0, AnimatorComponent_GetAnimationPackageCount, P)
RET(U, 0, AnimatorComponent_GetAnimationStateMachineCount, P)
RET(U, 0, AnimatorComponent_GetCharacterCount, P, S)
RET(S, "", AnimatorComponent_GetAnimationDictionaryName, P, U)
RET(S, "", AnimatorComponent_GetAnimationPackageName, P, U)
RET(S, "", AnimatorComponent_GetAnimationStateMachineName, P, U)
RET(S, "", AnimatorComponent_GetCharacterName, P, S, U)
RET(P, 0, AnimatorComponent_GetAnimationEvents_private, P)
RET(P, 0, AnimatorComponent_GetAnimationTrackWeightTables_private, P)
RET(P, 0, AnimatorComponent_GetAnimationVariables_private, P)
RET(P, 0, AnimatorComponent_GetCurrentClips_private, P)
RET(P, 0, AnimatorComponent_GetCurrentStates_private, P)
RET(int, 0, AnimatorComponent_GetVariableCount, P)
RET(int, -1, AnimatorComponent_GetVariableIndex, P, S)
RET(int, 0, AnimatorComponent_GetVariableType, P, int)
RET(B, 0, AnimatorComponent_GetBoolValue, P, int)
RET(int, 0, AnimatorComponent_GetIntValue, P, int)
RET(U, 0, AnimatorComponent_GetUIntValue, P, int)
RET(float, 0, AnimatorComponent_GetFloatValue, P, int)
RET(S, "", AnimatorComponent_GetStringValue, P, int)
NOP(AnimatorComponent_GetColorValue, P, int, P)
NOP(AnimatorComponent_GetQuaternionValue, P, int, P)
NOP(AnimatorComponent_GetVector2Value, P, int, P)
NOP(AnimatorComponent_GetVector3Value, P, int, P)
NOP(AnimatorComponent_SetBoolValue, P, int, B)
NOP(AnimatorComponent_SetIntValue, P, int, int)
NOP(AnimatorComponent_SetUIntValue, P, int, U)
NOP(AnimatorComponent_SetFloatValue, P, int, float)
NOP(AnimatorComponent_SetStringValue, P, int, P)
NOP(AnimatorComponent_SetColorValue, P, int, P)
NOP(AnimatorComponent_SetQuaternionValue, P, int, P)
NOP(AnimatorComponent_SetVector2Value, P, int, P)
NOP(AnimatorComponent_SetVector3Value, P, int, P)
NOP(AnimatorComponent_IgnoreTarget_private, P, S)
NOP(AnimatorComponent_LoadDatabase_private, P, S)
NOP(AnimatorComponent_OverrideClips_private, P, S)
NOP(AnimatorComponent_Reload, P, S)
NOP(AnimatorComponent_ResetAnimationFilter_private, P)
NOP(AnimatorComponent_ResetRootContext_private, P)
NOP(AnimatorComponent_ResolveDictionaryClips_private, P)
NOP(AnimatorComponent_RestoreClips_private, P)
NOP(AnimatorComponent_SetAnimSystem_private, P, P)
NOP(AnimatorComponent_SetRetargetingReference, P, S)
NOP(AnimatorComponent_SetStateMachine_private, P, P)
// A state machine's graph is absent: a trigger plays the blank clip its name pairs with (SkillUse: skill_use). The
// animator's next update raises the clip's event of that name, the update after it the clip's end, <Trigger>Ended.
static std::map<P, std::vector<std::string>> g_triggered, g_playing;
API void AnimatorComponent_RaiseEvent(P s, S name) { g_triggered[s].push_back(str(name)); }
API void AnimatorComponent_Update_private(P s, float dt) {
	if (!g_animatorEvent) return;
	std::vector<std::string> ended, started;
	ended.swap(g_playing[s]);
	started.swap(g_triggered[s]);
	for (auto &trigger : ended) g_animatorEvent(s, (trigger + "Ended").c_str());
	for (auto &trigger : started) {
		std::string clip;
		for (char c : trigger) {
			if (isupper(c) && !clip.empty() && islower(clip.back())) clip += '_';
			clip += (char)tolower(c);
		}
		g_animatorEvent(s, clip.c_str());
	}
	g_playing[s] = started;
}

// ---------------------------------------------------------------------------------------------------------------
// Particles: settings kept, nothing is emitted. f: 0 time scale, 1 birth rate, 2 lifetime; i: 0 schedule, 1 birth enabled, 2 max particles
API P ParticleSystemComponent_Construct() { Obj *o = newobj(1); o->i[1] = 1; return o; }
PROP_F(ParticleSystemComponent_SetTimeScale, ParticleSystemComponent_GetTimeScale, 0)
PROP_F(ParticleSystemComponent_SetBirthRate, ParticleSystemComponent_GetBirthRate, 1)
PROP_F(ParticleSystemComponent_SetLifetime, ParticleSystemComponent_GetLifetime, 2)
PROP_I(int, ParticleSystemComponent_SetAnimationSchedule, ParticleSystemComponent_GetAnimationSchedule, 0)
PROP_I(B, ParticleSystemComponent_SetBirthEnabled, ParticleSystemComponent_GetBirthEnabled, 1)
PROP_I(U, ParticleSystemComponent_SetMaximumParticles, ParticleSystemComponent_GetMaximumParticles, 2)
RET(B, 0, ParticleSystemComponent_GetHasParticlesAlive, P)
RET(int, 0, ParticleSystemComponent_GetParticlesCount, P)
RET(int, 0, ParticleSystemComponent_GetMaterialCount_private, P)
RET(P, 0, ParticleSystemComponent_GetMaterial_private, P, int)
NOP(ParticleSystemComponent_SetMaterial_private, P, int, P)
NOP(ParticleSystemComponent_OnBeforeRender_private, P)
NOP(ParticleSystemComponent_OnPostUpdate_private, P)
NOP(ParticleSystemComponent_Reset_private, P)
NOP(ParticleSystemComponent_Update_private, P, float)
NOP(ParticleSystemComponent_Warmup_private, P)

// PS3 samplers: their handles come from particle systems this stand-in never creates.
NOP(PS3Sampler_Destruct, P)
RET(int, 0, PS3Sampler_GetSamplerType_private, P)
NOP(PS3Sampler_Release_private, P)
NOP(PS3GeometrySampler_Destruct, P)
RET(P, 0, PS3GeometrySampler_GetMesh_private, P)
NOP(PS3GeometrySampler_SetMesh_private, P, P)
RET(int, 0, PS3GeometrySampler_GetVertexAttribute_private, P)
NOP(PS3GeometrySampler_SetVertexAttribute_private, P, int)
NOP(PS3ImageSampler_Destruct, P)
RET(S, "", PS3ImageSampler_GetImagePath_private, P)
RET(B, 0, PS3ImageSampler_SetImagePath_private, P, S)
NOP(PS3RandomSampler_Destruct, P)
RET(float, 0, PS3RandomSampler_GetFactor_private, P)
NOP(PS3RandomSampler_SetFactor_private, P, float)
RET(U, 0, PS3RandomSampler_GetSeed_private, P)
NOP(PS3RandomSampler_SetSeed_private, P, U)
NOP(PS3SpatialClosestSampler_Destruct, P)
RET(U, 0, PS3SpatialClosestSampler_GetRank_private, P)
NOP(PS3SpatialClosestSampler_SetRank_private, P, U)
NOP(PS3SpatialSampler_Destruct, P)
RET(S, "", PS3SpatialSampler_GetSpatialSetName_private, P)
