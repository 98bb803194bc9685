// Stand-in for the engine's NativeBox2D library: hands the 2D physics on to Debian's Box2D 2.4.
#include <box2d/box2d.h>
#include <box2d/b2_distance.h>
#include <algorithm>
#include <cfloat>
#include <cmath>
#include <list>
#include <map>
#include <mutex>
#include <unordered_set>
#include <vector>

typedef void *P;
typedef uint8_t B;   // bool marshalled as UnmanagedType.U1
#define API extern "C" __attribute__((visibility("default")))
#define LOCK std::lock_guard<std::recursive_mutex> lock_(g_mx)

struct V2 { float x, y; };                             // Ixtarex.Engine.Vector2
struct ContactData2D { P colliderA, colliderB; V2 normal; int pointCount; V2 point1, point2; };
struct PhysicsMaterial { float bounciness, friction; };
struct Limits2D { float lower, upper; };               // JointAngleLimits2D (radians), JointTranslationLimits2D
struct Motor2D { float maxMotorForce, motorSpeed; };   // JointMotor2D

static std::recursive_mutex g_mx;
static float g_scale = 1;                               // PhysicsWorldScale: Box2D length = game length * scale
static b2Vec2 toB(V2 v) { return b2Vec2(v.x * g_scale, v.y * g_scale); }
static b2Vec2 toB(b2Vec2 v) { return g_scale * v; }
static V2 fromB(b2Vec2 v) { return {v.x / g_scale, v.y / g_scale}; }

// ---------------------------------------------------------------------------------------------------------------
// World, settings, contact bookkeeping.
struct Collider;
struct Body { b2Body *b; std::vector<Collider *> colliders; V2 force{0, 0}; };
struct Pair { Collider *a, *b; bool operator<(const Pair &o) const { return a != o.a ? a < o.a : b < o.b; } };

static b2World *g_world;
static b2Body *g_ground;
static V2 g_gravity{0, -9.81f};
static int g_velocityIterations = 8, g_positionIterations = 3;
// Box2D 2.4 fixes these at compile time: kept and read back (the velocity threshold is applied to new fixtures).
static float g_linearSlop = b2_linearSlop, g_angularSlop = b2_angularSlop, g_velocityThreshold = 1, g_maxLinearCorrection = b2_maxLinearCorrection,
             g_maxAngularCorrection = b2_maxAngularCorrection, g_baumgarte = b2_baumgarte, g_toiBaumgarte = b2_toiBaumgarte,
             g_timeToSleep = b2_timeToSleep, g_linearSleepTolerance = b2_linearSleepTolerance, g_angularSleepTolerance = b2_angularSleepTolerance;
static bool g_collectImpulses, g_suppressEnds;
static std::vector<int> g_masks;                        // CollisionMatrix.Data: g_masks[layer] has bit j when layer collides with layer j
static std::vector<ContactData2D> g_begins, g_ends;
static size_t g_beginsDelivered, g_endsDelivered;
static std::map<Pair, int> g_touching;
static std::vector<V2> g_impulsePoints, g_impulses;
static std::unordered_set<void *> g_bodies, g_colliders, g_joints;

enum Kind { BOX, CIRCLE, POLYGON, EDGE, CATENARY };
struct Collider {
	Kind kind;
	V2 size{1, 1}, offset{0, 0};
	float radius = 0.5f;
	std::vector<b2Vec2> points;                         // game units
	bool closed = false, trigger = false, built = false;   // built: a catenary's chain exists
	float density = 1;
	PhysicsMaterial material{0, 0.4f};
	int layer = 0;
	Body *body = nullptr;
	std::vector<b2Fixture *> fixtures;
	std::vector<std::vector<b2Vec2>> shapes;            // convex pieces / outlines, game units, local
	explicit Collider(Kind k) : kind(k) {}
	virtual ~Collider() {}
};
static Collider *fixtureCollider(b2Fixture *f) { return (Collider *)f->GetUserData().pointer; }

static void record(std::vector<ContactData2D> &list, b2Contact *c) {
	b2WorldManifold wm;
	c->GetWorldManifold(&wm);
	ContactData2D d{fixtureCollider(c->GetFixtureA()), fixtureCollider(c->GetFixtureB()), {wm.normal.x, wm.normal.y}, c->GetManifold()->pointCount,
	                fromB(wm.points[0]), fromB(wm.points[1])};
	if (d.pointCount == 0) d.point1 = d.point2 = {0, 0};
	list.push_back(d);
}

struct Listener : b2ContactListener, b2ContactFilter, b2DestructionListener {
	static bool samePair(b2Contact *c, Pair &p) {
		p = {fixtureCollider(c->GetFixtureA()), fixtureCollider(c->GetFixtureB())};
		if (p.b < p.a) std::swap(p.a, p.b);
		return p.a == p.b;
	}
	void BeginContact(b2Contact *c) override {
		Pair p;
		if (!samePair(c, p) && g_touching[p]++ == 0) record(g_begins, c);
	}
	void EndContact(b2Contact *c) override {
		Pair p;
		if (samePair(c, p)) return;
		auto it = g_touching.find(p);
		if (it == g_touching.end() || --it->second > 0) return;
		g_touching.erase(it);
		if (!g_suppressEnds) record(g_ends, c);
	}
	void PostSolve(b2Contact *c, const b2ContactImpulse *impulse) override {
		if (!g_collectImpulses) return;
		b2WorldManifold wm;
		c->GetWorldManifold(&wm);
		for (int i = 0; i < impulse->count; i++) {
			g_impulsePoints.push_back(fromB(wm.points[i]));
			g_impulses.push_back(fromB(impulse->normalImpulses[i] * wm.normal));
		}
	}
	bool ShouldCollide(b2Fixture *a, b2Fixture *b) override {
		int la = fixtureCollider(a)->layer, lb = fixtureCollider(b)->layer;
		if (la < 0 || la >= (int)g_masks.size() || lb < 0 || lb >= 32) return true;
		return (g_masks[la] >> lb) & 1;
	}
	void SayGoodbye(b2Joint *j) override { if (j->GetUserData().pointer) *(b2Joint **)j->GetUserData().pointer = nullptr; }
	void SayGoodbye(b2Fixture *) override {}
} g_listener;

static b2World *world() {
	if (!g_world) {
		g_world = new b2World(toB(g_gravity));
		g_world->SetContactListener(&g_listener);
		g_world->SetContactFilter(&g_listener);
		g_world->SetDestructionListener(&g_listener);
		b2BodyDef def;
		g_ground = g_world->CreateBody(&def);
	}
	return g_world;
}
static void purge(Collider *c) {
	for (auto *list : {&g_begins, &g_ends}) {
		size_t &delivered = list == &g_begins ? g_beginsDelivered : g_endsDelivered;
		for (size_t i = list->size(); i-- > 0;)
			if ((*list)[i].colliderA == c || (*list)[i].colliderB == c) { list->erase(list->begin() + i); if (i < delivered) delivered--; }
	}
	for (auto it = g_touching.begin(); it != g_touching.end();) it = it->first.a == c || it->first.b == c ? g_touching.erase(it) : std::next(it);
}

// ---------------------------------------------------------------------------------------------------------------
// Geometry: convex pieces of a collider (polygons are split into triangles unless convex with at most 8 vertices).
static float cross(b2Vec2 o, b2Vec2 a, b2Vec2 b) { return b2Cross(a - o, b - o); }
static float area(const std::vector<b2Vec2> &v) { float s = 0; for (size_t i = 0; i < v.size(); i++) s += b2Cross(v[i], v[(i + 1) % v.size()]); return s / 2; }
static std::vector<b2Vec2> dedupe(const std::vector<b2Vec2> &in, bool loop) {
	std::vector<b2Vec2> v;
	for (auto &p : in) if (v.empty() || b2DistanceSquared(toB(v.back()), toB(p)) > 4 * b2_linearSlop * b2_linearSlop) v.push_back(p);
	if (loop) while (v.size() > 1 && b2DistanceSquared(toB(v.front()), toB(v.back())) <= 4 * b2_linearSlop * b2_linearSlop) v.pop_back();
	return v;
}
static bool convex(const std::vector<b2Vec2> &v) {
	for (size_t i = 0; i < v.size(); i++) if (cross(v[i], v[(i + 1) % v.size()], v[(i + 2) % v.size()]) < 0) return false;
	return true;
}
static std::vector<std::vector<b2Vec2>> pieces(std::vector<b2Vec2> v) {
	v = dedupe(v, true);
	std::vector<std::vector<b2Vec2>> out;
	if (v.size() < 3) return out;
	if (area(v) < 0) std::reverse(v.begin(), v.end());
	if (v.size() <= b2_maxPolygonVertices && convex(v)) return {v};
	while (v.size() > 3) {                               // ear clipping
		size_t n = v.size(), ear = n;
		for (size_t i = 0; i < n && ear == n; i++) {
			b2Vec2 a = v[(i + n - 1) % n], b = v[i], c = v[(i + 1) % n];
			if (cross(a, b, c) <= 0) continue;
			bool inside = false;
			for (size_t j = 0; j < n && !inside; j++) {
				b2Vec2 p = v[j];
				if (j == i || j == (i + 1) % n || j == (i + n - 1) % n) continue;
				inside = cross(a, b, p) >= 0 && cross(b, c, p) >= 0 && cross(c, a, p) >= 0;
			}
			if (!inside) ear = i;
		}
		if (ear == n) ear = 0;                           // self-intersecting outline: clip anyway
		out.push_back({v[(ear + n - 1) % n], v[ear], v[(ear + 1) % n]});
		v.erase(v.begin() + ear);
	}
	out.push_back(v);
	return out;
}
static std::vector<b2Vec2> boxOutline(V2 size, V2 offset) {
	float hx = size.x / 2, hy = size.y / 2;
	return {{offset.x - hx, offset.y - hy}, {offset.x + hx, offset.y - hy}, {offset.x + hx, offset.y + hy}, {offset.x - hx, offset.y + hy}};
}
static void computeShapes(Collider *c) {
	c->shapes.clear();
	switch (c->kind) {
	case BOX: c->shapes.push_back(boxOutline(c->size, c->offset)); break;
	case CIRCLE: {
		std::vector<b2Vec2> o;
		for (int i = 0; i < 16; i++) o.push_back({c->offset.x + c->radius * cosf(i * b2_pi / 8), c->offset.y + c->radius * sinf(i * b2_pi / 8)});
		c->shapes.push_back(o);
		break;
	}
	case POLYGON: c->shapes = pieces(c->points); break;
	case EDGE: if (!c->points.empty()) c->shapes.push_back(c->points); break;
	case CATENARY: break;
	}
}

static b2FixtureDef fixtureDef(Collider *c, const b2Shape *shape) {
	b2FixtureDef d;
	d.shape = shape;
	d.density = c->density;
	d.friction = c->material.friction;
	d.restitution = c->material.bounciness;
	d.restitutionThreshold = g_velocityThreshold * g_scale;
	d.isSensor = c->trigger;
	d.userData.pointer = (uintptr_t)c;
	return d;
}
static void addFixture(Collider *c, b2Body *b, const b2Shape &shape) { b2FixtureDef d = fixtureDef(c, &shape); c->fixtures.push_back(b->CreateFixture(&d)); }
static bool polygonShape(const std::vector<b2Vec2> &v, b2PolygonShape &s) {
	std::vector<b2Vec2> pts;
	for (auto &p : v) pts.push_back(toB(p));
	if (pts.size() < 3 || pts.size() > b2_maxPolygonVertices || fabsf(area(pts)) < 4 * b2_linearSlop * b2_linearSlop) return false;
	s.Set(pts.data(), (int)pts.size());
	return true;
}
static void buildCatenary(struct Catenary *k);
static void destroyFixtures(Collider *c) {
	for (b2Fixture *f : c->fixtures) f->GetBody()->DestroyFixture(f);
	c->fixtures.clear();
}
static void buildFixtures(Collider *c) {
	if (c->kind == CATENARY) return buildCatenary((Catenary *)c);
	destroyFixtures(c);
	if (!c->body) return;
	b2Body *b = c->body->b;
	switch (c->kind) {
	case BOX:
		if (c->size.x > 0 && c->size.y > 0) {
			b2PolygonShape s;
			s.SetAsBox(c->size.x * g_scale / 2, c->size.y * g_scale / 2, toB(c->offset), 0);
			addFixture(c, b, s);
		}
		break;
	case CIRCLE:
		if (c->radius > 0) {
			b2CircleShape s;
			s.m_radius = c->radius * g_scale;
			s.m_p = toB(c->offset);
			addFixture(c, b, s);
		}
		break;
	case POLYGON:
		for (auto &piece : c->shapes) { b2PolygonShape s; if (polygonShape(piece, s)) addFixture(c, b, s); }
		break;
	case EDGE: {
		std::vector<b2Vec2> v = dedupe(c->points, c->closed);
		for (auto &p : v) p = toB(p);
		if (c->closed && v.size() >= 3) { b2ChainShape s; s.CreateLoop(v.data(), (int)v.size()); addFixture(c, b, s); }
		else if (v.size() == 2) { b2EdgeShape s; s.SetTwoSided(v[0], v[1]); addFixture(c, b, s); }
		else if (v.size() > 2) {
			b2ChainShape s;
			s.CreateChain(v.data(), (int)v.size(), v[0] + (v[0] - v[1]), v.back() + (v.back() - v[v.size() - 2]));
			addFixture(c, b, s);
		}
		break;
	}
	case CATENARY: break;
	}
}
// Geometry changed: rebuild the fixtures without reporting the pairs that keep touching as ended.
static void refresh(Collider *c) {
	computeShapes(c);
	if (!(c->kind == CATENARY ? c->built : c->body != nullptr)) return;
	g_suppressEnds = true;
	buildFixtures(c);
	g_suppressEnds = false;
}
static void detach(Collider *c) {
	destroyFixtures(c);
	if (c->body) { auto &l = c->body->colliders; l.erase(std::remove(l.begin(), l.end(), c), l.end()); }
	c->body = nullptr;
}

// ---------------------------------------------------------------------------------------------------------------
// Catenary2D: a chain of box segments hung between two anchors with revolute joints.
struct Catenary : Collider {
	bool simulated = true, collideConnected = false;
	float linearDamping = 0, angularDamping = 0, length = 1, overlap = 0;
	V2 shapeSize{0.2f, 0.05f}, anchorA{0, 0}, anchorB{1, 0};
	std::vector<b2Body *> segments;
	std::vector<b2Joint *> links;                     // links[i] joins segment i and i+1; null once sliced
	b2Joint *endA = nullptr, *endB = nullptr;
	std::list<b2Joint *> attachments;
	Catenary() : Collider(CATENARY) {}
};
static b2Joint *revolute(b2Body *a, b2Body *b, b2Vec2 worldAnchor, bool collide, b2Joint **slot) {
	b2RevoluteJointDef d;
	d.Initialize(a, b, worldAnchor);
	d.collideConnected = collide;
	d.userData.pointer = (uintptr_t)slot;
	return *slot = world()->CreateJoint(&d);
}
static void clearCatenary(Catenary *k) {
	destroyFixtures(k);
	for (b2Body *s : k->segments) world()->DestroyBody(s);   // joints go with them (SayGoodbye clears the slots)
	k->segments.clear();
	k->links.clear();
	k->attachments.clear();
	k->shapes.clear();
}
static void buildCatenary(Catenary *k) {
	clearCatenary(k);
	b2Vec2 a = toB(k->anchorA), b = toB(k->anchorB), dir = b - a;
	float span = dir.Normalize(), len = std::max(k->length, 0.f) * g_scale, w = k->shapeSize.x * g_scale, h = k->shapeSize.y * g_scale;
	if (len <= 0 || w <= 0 || h <= 0) return;
	if (span < b2_linearSlop) dir = b2Vec2(1, 0);
	float pitch = w * std::max(0.01f, 1 - k->overlap / 100);
	int n = std::max(1, std::min(512, (int)ceilf(len / pitch)));
	float step = len / n, angle = atan2f(dir.y, dir.x);
	for (int i = 0; i < n; i++) {
		b2BodyDef def;
		def.type = b2_dynamicBody;
		def.position = a + (span * (i + 0.5f) / n) * dir;
		def.angle = angle;
		def.linearDamping = k->linearDamping;
		def.angularDamping = k->angularDamping;
		def.enabled = k->simulated;
		b2Body *s = world()->CreateBody(&def);
		b2PolygonShape shape;
		shape.SetAsBox(std::max(w, step) / 2, h / 2);
		addFixture(k, s, shape);
		k->segments.push_back(s);
	}
	k->links.assign(n - 1, nullptr);
	for (int i = 0; i + 1 < n; i++) revolute(k->segments[i], k->segments[i + 1], a + (span * (i + 1) / n) * dir, k->collideConnected, &k->links[i]);
	revolute(g_ground, k->segments.front(), a, k->collideConnected, &k->endA);
	revolute(g_ground, k->segments.back(), b, k->collideConnected, &k->endB);
	for (b2Body *s : k->segments) {
		std::vector<b2Vec2> o;
		for (auto &p : boxOutline({std::max(w, step) / g_scale, h / g_scale}, {0, 0})) o.push_back(p);
		k->shapes.push_back(o);
	}
	k->built = true;
}
static int nearestSegment(Catenary *k, V2 pos) {
	int best = -1;
	float bestD = FLT_MAX;
	for (size_t i = 0; i < k->segments.size(); i++) {
		float d = b2DistanceSquared(k->segments[i]->GetPosition(), toB(pos));
		if (d < bestD) { bestD = d; best = (int)i; }
	}
	return best;
}

// ---------------------------------------------------------------------------------------------------------------
// PhysicsBox2D: the world.
API void PhysicsBox2D_SetGravity(const V2 *g) { LOCK; g_gravity = *g; world()->SetGravity(toB(g_gravity)); }
API void PhysicsBox2D_GetGravity(V2 *r) { *r = g_gravity; }
API void PhysicsBox2D_SetVelocityIterations(int v) { g_velocityIterations = v; }
API int PhysicsBox2D_GetVelocityIterations() { return g_velocityIterations; }
API void PhysicsBox2D_SetPositionIterations(int v) { g_positionIterations = v; }
API int PhysicsBox2D_GetPositionIterations() { return g_positionIterations; }
#define SETTING(Name, var) API void PhysicsBox2D_Set##Name(float v) { var = v; } API float PhysicsBox2D_Get##Name() { return var; }
SETTING(LinearSlop, g_linearSlop)
SETTING(AngularSlop, g_angularSlop)
SETTING(VelocityThreshold, g_velocityThreshold)
SETTING(MaxLinearCorrection, g_maxLinearCorrection)
SETTING(MaxAngularCorrection, g_maxAngularCorrection)
SETTING(BaumgarteScale, g_baumgarte)
SETTING(BaumgarteTimeOfImpactScale, g_toiBaumgarte)
SETTING(TimeToSleep, g_timeToSleep)
SETTING(LinearSleepTolerance, g_linearSleepTolerance)
SETTING(AngularSleepTolerance, g_angularSleepTolerance)
API void PhysicsBox2D_SetAllowSleeping(B v) { LOCK; world()->SetAllowSleeping(v); }
API B PhysicsBox2D_GetAllowSleeping() { LOCK; return world()->GetAllowSleeping(); }

static void step(float dt) {
	LOCK;
	world();
	g_begins.erase(g_begins.begin(), g_begins.begin() + g_beginsDelivered);
	g_ends.erase(g_ends.begin(), g_ends.begin() + g_endsDelivered);
	g_impulsePoints.clear();
	g_impulses.clear();
	if (dt > 0)
		for (void *p : g_bodies) {
			Body *b = (Body *)p;
			if (b->force.x != 0 || b->force.y != 0) b->b->ApplyForceToCenter(toB(b->force), true);
		}
	g_world->Step(dt, g_velocityIterations, g_positionIterations);
	g_beginsDelivered = g_begins.size();
	g_endsDelivered = g_ends.size();
}
API void PhysicsBox2D_Update(float dt) { step(dt > 0 ? dt : 0); }
API void PhysicsBox2D_UpdateContactsOnly() { step(0); }
API int PhysicsBox2D_GetContactsBeginCount() { LOCK; return (int)g_begins.size(); }
API void PhysicsBox2D_GetContactsBeginData(int i, ContactData2D *r) { LOCK; if (i >= 0 && i < (int)g_begins.size()) *r = g_begins[i]; }
API int PhysicsBox2D_GetContactsEndCount() { LOCK; return (int)g_ends.size(); }
API void PhysicsBox2D_GetContactsEndData(int i, ContactData2D *r) { LOCK; if (i >= 0 && i < (int)g_ends.size()) *r = g_ends[i]; }
API void PhysicsBox2D_GetProfilerData(b2Profile *r) { LOCK; *r = world()->GetProfile(); }
API void PhysicsBox2D_SetCollectingActiveImpulses(B v) { g_collectImpulses = v; }
API int PhysicsBox2D_GetActiveImpulseCount() { LOCK; return (int)g_impulses.size(); }
API void PhysicsBox2D_GetActiveImpulseContactPoint(int i, V2 *r) { LOCK; if (i >= 0 && i < (int)g_impulsePoints.size()) *r = g_impulsePoints[i]; }
API void PhysicsBox2D_GetActiveImpulseNormalImpulse(int i, V2 *r) { LOCK; if (i >= 0 && i < (int)g_impulses.size()) *r = g_impulses[i]; }
API void PhysicsBox2D_SetCollisionMasks_private(const int *masks, int count) { LOCK; g_masks.assign(masks, masks + std::max(count, 0)); }

static void rescaleWorld(float k);
API void PhysicsBox2D_SetPhysicsWorldScale(float v) {
	LOCK;
	if (v <= 0 || v == g_scale) return;
	float k = v / g_scale;
	g_scale = v;
	rescaleWorld(k);
}
API float PhysicsBox2D_GetPhysicsWorldScale() { return g_scale; }

// Ray casts: layerMask has bit n for collision layer n.
struct RayHit { float fraction; b2Vec2 point, normal; Collider *c; };
struct RayCollector : b2RayCastCallback {
	int mask;
	int mode;                                           // 0 closest, 1 any, 2 all
	std::vector<RayHit> hits;
	float ReportFixture(b2Fixture *f, const b2Vec2 &p, const b2Vec2 &n, float fraction) override {
		Collider *c = fixtureCollider(f);
		if (c->layer >= 0 && c->layer < 32 && !((mask >> c->layer) & 1)) return -1;
		hits.push_back({fraction, p, n, c});
		return mode == 0 ? fraction : mode == 1 ? 0 : 1;
	}
};
static std::vector<RayHit> raycast(const V2 *p1, const V2 *p2, int mask, int mode) {
	RayCollector rc;
	rc.mask = mask;
	rc.mode = mode;
	if (b2DistanceSquared(toB(*p1), toB(*p2)) > 0) world()->RayCast(&rc, toB(*p1), toB(*p2));
	std::sort(rc.hits.begin(), rc.hits.end(), [](const RayHit &a, const RayHit &b) { return a.fraction < b.fraction; });
	return rc.hits;
}
API B PhysicsBox2D_RaycastClosest(const V2 *p1, const V2 *p2, int mask, V2 *point, V2 *normal, P *collider) {
	LOCK;
	auto hits = raycast(p1, p2, mask, 0);
	if (hits.empty()) return 0;
	*point = fromB(hits[0].point);
	*normal = {hits[0].normal.x, hits[0].normal.y};
	*collider = hits[0].c;
	return 1;
}
API B PhysicsBox2D_RaycastAny(const V2 *p1, const V2 *p2, int mask) { LOCK; return !raycast(p1, p2, mask, 1).empty(); }
API int PhysicsBox2D_RaycastAll(const V2 *p1, const V2 *p2, int mask, V2 *points, V2 *normals, P *colliders, int maxCount) {
	LOCK;
	auto hits = raycast(p1, p2, mask, 2);
	int n = std::min((int)hits.size(), std::max(maxCount, 0));
	for (int i = 0; i < n; i++) { points[i] = fromB(hits[i].point); normals[i] = {hits[i].normal.x, hits[i].normal.y}; colliders[i] = hits[i].c; }
	return n;
}

// Overlap queries against the fixtures of one collider.
struct Overlap { Collider *c; b2Fixture *mine, *other; };
static std::vector<Overlap> overlaps(Collider *c) {
	std::vector<Overlap> out;
	struct Query : b2QueryCallback {
		std::vector<b2Fixture *> found;
		bool ReportFixture(b2Fixture *f) override { found.push_back(f); return true; }
	};
	for (b2Fixture *mine : c->fixtures)
		for (int ci = 0; ci < mine->GetShape()->GetChildCount(); ci++) {
			Query q;
			world()->QueryAABB(&q, mine->GetAABB(ci));
			for (b2Fixture *f : q.found) {
				Collider *other = fixtureCollider(f);
				if (other == c) continue;
				bool hit = false;
				for (int cj = 0; cj < f->GetShape()->GetChildCount() && !hit; cj++)
					hit = b2TestOverlap(mine->GetShape(), ci, f->GetShape(), cj, mine->GetBody()->GetTransform(), f->GetBody()->GetTransform());
				if (hit && std::none_of(out.begin(), out.end(), [&](const Overlap &o) { return o.c == other; })) out.push_back({other, mine, f});
			}
		}
	return out;
}
API int PhysicsBox2D_CollideWithCollider_private(P collider, P *out, int maxCount) {
	LOCK;
	auto o = overlaps((Collider *)collider);
	int n = std::min((int)o.size(), std::max(maxCount, 0));
	for (int i = 0; i < n; i++) out[i] = o[i].c;
	return n;
}
API B PhysicsBox2D_CollideClosestWithCollider_private(P collider, V2 *point, V2 *normal, P *out) {
	LOCK;
	auto o = overlaps((Collider *)collider);
	if (o.empty()) return 0;
	b2Vec2 center = o[0].mine->GetBody()->GetWorldCenter();
	auto best = std::min_element(o.begin(), o.end(), [&](const Overlap &a, const Overlap &b) {
		return b2DistanceSquared(center, a.other->GetBody()->GetWorldCenter()) < b2DistanceSquared(center, b.other->GetBody()->GetWorldCenter());
	});
	b2DistanceInput in;
	in.proxyA.Set(best->mine->GetShape(), 0);
	in.proxyB.Set(best->other->GetShape(), 0);
	in.transformA = best->mine->GetBody()->GetTransform();
	in.transformB = best->other->GetBody()->GetTransform();
	in.useRadii = true;
	b2SimplexCache cache;
	cache.count = 0;
	b2DistanceOutput d;
	b2Distance(&d, &cache, &in);
	b2Vec2 n = best->other->GetBody()->GetWorldCenter() - center;
	n.Normalize();
	*point = fromB(d.pointB);
	*normal = {n.x, n.y};
	*out = best->c;
	return 1;
}

// ---------------------------------------------------------------------------------------------------------------
// RigidBody2D.
#define BODY(s) (((Body *)(s))->b)
API P RigidBody2D_Construct() {
	LOCK;
	b2BodyDef def;
	def.type = b2_staticBody;
	def.enabled = false;
	Body *b = new Body;
	b->b = world()->CreateBody(&def);
	b->b->GetUserData().pointer = (uintptr_t)b;
	g_bodies.insert(b);
	return b;
}
API void RigidBody2D_Destruct(P self) {
	LOCK;
	if (!g_bodies.erase(self)) return;
	Body *b = (Body *)self;
	for (Collider *c : std::vector<Collider *>(b->colliders)) detach(c);
	world()->DestroyBody(b->b);
	delete b;
}
API void RigidBody2D_SetBodyType_private(P s, int type) { LOCK; BODY(s)->SetType(type == 0 ? b2_dynamicBody : type == 1 ? b2_kinematicBody : b2_staticBody); }
API B RigidBody2D_GetSimulated(P s) { LOCK; return BODY(s)->IsEnabled(); }
API void RigidBody2D_SetSimulated(P s, B v) { LOCK; BODY(s)->SetEnabled(v); }
API B RigidBody2D_GetSleepingAllowed(P s) { LOCK; return BODY(s)->IsSleepingAllowed(); }
API void RigidBody2D_SetSleepingAllowed(P s, B v) { LOCK; BODY(s)->SetSleepingAllowed(v); }
API float RigidBody2D_GetLinearDrag(P s) { LOCK; return BODY(s)->GetLinearDamping(); }
API void RigidBody2D_SetLinearDrag(P s, float v) { LOCK; BODY(s)->SetLinearDamping(v); }
API float RigidBody2D_GetAngularDrag(P s) { LOCK; return BODY(s)->GetAngularDamping(); }
API void RigidBody2D_SetAngularDrag(P s, float v) { LOCK; BODY(s)->SetAngularDamping(v); }
API void RigidBody2D_GetLinearVelocity(P s, V2 *r) { LOCK; *r = fromB(BODY(s)->GetLinearVelocity()); }
API void RigidBody2D_SetLinearVelocity(P s, const V2 *v) { LOCK; BODY(s)->SetLinearVelocity(toB(*v)); }
API float RigidBody2D_GetAngularVelocity(P s) { LOCK; return BODY(s)->GetAngularVelocity(); }
API void RigidBody2D_SetAngularVelocity(P s, float v) { LOCK; BODY(s)->SetAngularVelocity(v); }
API void RigidBody2D_GetCenterOfMass(P s, V2 *r) { LOCK; *r = fromB(BODY(s)->GetWorldCenter()); }
API int RigidBody2D_GetCollisionDetectionMode(P s) { LOCK; return BODY(s)->IsBullet() ? 1 : 0; }
API void RigidBody2D_SetCollisionDetectionMode(P s, int v) { LOCK; BODY(s)->SetBullet(v == 1); }
API void RigidBody2D_SetFreezeRotation_private(P s, B v) { LOCK; BODY(s)->SetFixedRotation(v); }
API float RigidBody2D_GetGravityScale(P s) { LOCK; return BODY(s)->GetGravityScale(); }
API void RigidBody2D_SetGravityScale(P s, float v) { LOCK; BODY(s)->SetGravityScale(v); }
API void RigidBody2D_GetContinuousForce(P s, V2 *r) { *r = ((Body *)s)->force; }
API void RigidBody2D_SetContinuousForce(P s, const V2 *v) { ((Body *)s)->force = *v; }
API float RigidBody2D_GetInertia(P s) { LOCK; return BODY(s)->GetInertia(); }
API float RigidBody2D_GetMass(P s) { LOCK; return BODY(s)->GetMass(); }
API void RigidBody2D_GetPosition_private(P s, V2 *r) { LOCK; *r = fromB(BODY(s)->GetPosition()); }
API void RigidBody2D_SetPosition_private(P s, const V2 *v) { LOCK; BODY(s)->SetTransform(toB(*v), BODY(s)->GetAngle()); }
API float RigidBody2D_GetRotation_private(P s) { LOCK; return BODY(s)->GetAngle(); }
API void RigidBody2D_SetRotation_private(P s, float v) { LOCK; BODY(s)->SetTransform(BODY(s)->GetPosition(), v); }
API void RigidBody2D_AddForce(P s, const V2 *f, int mode) {
	LOCK;
	if (mode == 1) BODY(s)->ApplyLinearImpulseToCenter(toB(*f), true); else BODY(s)->ApplyForceToCenter(toB(*f), true);
}
API void RigidBody2D_AddForceAtPosition(P s, const V2 *f, const V2 *pos, int mode) {
	LOCK;
	if (mode == 1) BODY(s)->ApplyLinearImpulse(toB(*f), toB(*pos), true); else BODY(s)->ApplyForce(toB(*f), toB(*pos), true);
}
API void RigidBody2D_AddTorque(P s, float t, int mode) {
	LOCK;
	t *= g_scale * g_scale;
	if (mode == 1) BODY(s)->ApplyAngularImpulse(t, true); else BODY(s)->ApplyTorque(t, true);
}
API B RigidBody2D_IsAwake(P s) { LOCK; return BODY(s)->IsAwake(); }
API B RigidBody2D_IsSleeping(P s) { LOCK; return !BODY(s)->IsAwake(); }
API void RigidBody2D_AttachCollider(P s, P collider) {
	LOCK;
	Collider *c = (Collider *)collider;
	if (c->kind == CATENARY || c->body == s || !g_colliders.count(c)) return;
	detach(c);
	c->body = (Body *)s;
	c->body->colliders.push_back(c);
	buildFixtures(c);
}
API void RigidBody2D_DetachCollider(P s, P collider) { LOCK; Collider *c = (Collider *)collider; if (g_colliders.count(c) && c->body == s) detach(c); }
API void RigidBody2D_ClearAttachedColliders(P s) { LOCK; for (Collider *c : std::vector<Collider *>(((Body *)s)->colliders)) detach(c); }

// ---------------------------------------------------------------------------------------------------------------
// Colliders: every kind shares the Collider2D entry points (C# passes the most derived handle).
#define COL(s) ((Collider *)(s))
static P newCollider(Collider *c) { LOCK; computeShapes(c); g_colliders.insert(c); return c; }
static void destroyCollider(P self) {
	LOCK;
	if (!g_colliders.erase(self)) return;
	Collider *c = COL(self);
	g_suppressEnds = true;
	if (c->kind == CATENARY) clearCatenary((Catenary *)c);
	detach(c);
	g_suppressEnds = false;
	purge(c);
	delete c;
}
API P BoxCollider2D_Construct() { return newCollider(new Collider(BOX)); }
API P CircleCollider2D_Construct() { return newCollider(new Collider(CIRCLE)); }
API P PolygonCollider2D_Construct() { return newCollider(new Collider(POLYGON)); }
API P EdgeCollider2D_Construct() { return newCollider(new Collider(EDGE)); }
API P Catenary2D_Construct() { return newCollider(new Catenary); }
API void Collider2D_Destruct(P s) { destroyCollider(s); }
API void BoxCollider2D_Destruct(P s) { destroyCollider(s); }
API void CircleCollider2D_Destruct(P s) { destroyCollider(s); }
API void PolygonCollider2D_Destruct(P s) { destroyCollider(s); }
API void EdgeCollider2D_Destruct(P s) { destroyCollider(s); }
API void Catenary2D_Destruct(P s) { destroyCollider(s); }

API void BoxCollider2D_GetSize_private(P s, V2 *r) { *r = COL(s)->size; }
API void BoxCollider2D_SetSize_private(P s, const V2 *v) { LOCK; COL(s)->size = *v; refresh(COL(s)); }
API void BoxCollider2D_GetOffset_private(P s, V2 *r) { *r = COL(s)->offset; }
API void BoxCollider2D_SetOffset_private(P s, const V2 *v) { LOCK; COL(s)->offset = *v; refresh(COL(s)); }
API float CircleCollider2D_GetRadius_private(P s) { return COL(s)->radius; }
API void CircleCollider2D_SetRadius_private(P s, float v) { LOCK; COL(s)->radius = v; refresh(COL(s)); }
API void CircleCollider2D_GetOffset_private(P s, V2 *r) { *r = COL(s)->offset; }
API void CircleCollider2D_SetOffset_private(P s, const V2 *v) { LOCK; COL(s)->offset = *v; refresh(COL(s)); }
API void PolygonCollider2D_SetPoints_private(P s, const b2Vec2 *pts, int n) { LOCK; COL(s)->points.assign(pts, pts + std::max(n, 0)); refresh(COL(s)); }
API void EdgeCollider2D_SetPoints_private(P s, const b2Vec2 *pts, int n, B closed) {
	LOCK;
	COL(s)->points.assign(pts, pts + std::max(n, 0));
	COL(s)->closed = closed;
	refresh(COL(s));
}

API B Collider2D_GetIsTrigger_private(P s) { return COL(s)->trigger; }
API void Collider2D_SetIsTrigger_private(P s, B v) { LOCK; COL(s)->trigger = v; for (b2Fixture *f : COL(s)->fixtures) f->SetSensor(v); }
API float Collider2D_GetDensity(P s) { return COL(s)->density; }
API void Collider2D_SetDensity(P s, float v) {
	LOCK;
	COL(s)->density = v;
	for (b2Fixture *f : COL(s)->fixtures) { f->SetDensity(v); f->GetBody()->ResetMassData(); }
}
API PhysicsMaterial Collider2D_GetCurrentPhysicsMaterial(P s) { return COL(s)->material; }
API void Collider2D_SetCurrentPhysicsMaterial(P s, PhysicsMaterial m) {
	LOCK;
	COL(s)->material = m;
	for (b2Fixture *f : COL(s)->fixtures) { f->SetFriction(m.friction); f->SetRestitution(m.bounciness); }
}
API void Collider2D_SetCollisionLayer_private(P s, int layer) { COL(s)->layer = layer; }
API void Collider2D_UpdateFilterData(P s) { LOCK; for (b2Fixture *f : COL(s)->fixtures) f->Refilter(); }
API int Collider2D_GetShapeCount(P s) { LOCK; return (int)COL(s)->shapes.size(); }
API int Collider2D_GetShapeVertexCount(P s, int i) { LOCK; auto &sh = COL(s)->shapes; return i >= 0 && i < (int)sh.size() ? (int)sh[i].size() : 0; }
API void Collider2D_GetShapeVertex(P s, int i, int j, V2 *r) {
	LOCK;
	Collider *c = COL(s);
	if (i < 0 || i >= (int)c->shapes.size() || j < 0 || j >= (int)c->shapes[i].size()) return;
	b2Vec2 v = c->shapes[i][j];
	if (c->kind == CATENARY) v = (1 / g_scale) * ((Catenary *)c)->segments[i]->GetWorldPoint(toB(v));
	*r = {v.x, v.y};
}

#define CAT(s) ((Catenary *)(s))
API B Catenary2D_GetSimulated(P s) { return CAT(s)->simulated; }
API void Catenary2D_SetSimulated(P s, B v) { LOCK; CAT(s)->simulated = v; for (b2Body *b : CAT(s)->segments) b->SetEnabled(v); }
API B Catenary2D_GetCollideConnected(P s) { return CAT(s)->collideConnected; }
API void Catenary2D_SetCollideConnected(P s, B v) { LOCK; CAT(s)->collideConnected = v; if (CAT(s)->built) refresh(CAT(s)); }
API float Catenary2D_GetLinearDamping(P s) { return CAT(s)->linearDamping; }
API void Catenary2D_SetLinearDamping(P s, float v) { LOCK; CAT(s)->linearDamping = v; for (b2Body *b : CAT(s)->segments) b->SetLinearDamping(v); }
API float Catenary2D_GetAngularDamping(P s) { return CAT(s)->angularDamping; }
API void Catenary2D_SetAngularDamping(P s, float v) { LOCK; CAT(s)->angularDamping = v; for (b2Body *b : CAT(s)->segments) b->SetAngularDamping(v); }
API void Catenary2D_GetShapeSize_private(P s, V2 *r) { *r = CAT(s)->shapeSize; }
API void Catenary2D_SetShapeSize_private(P s, const V2 *v) { LOCK; CAT(s)->shapeSize = *v; if (CAT(s)->built) refresh(CAT(s)); }
API float Catenary2D_GetLength_private(P s) { return CAT(s)->length; }
API void Catenary2D_SetLength_private(P s, float v) { LOCK; CAT(s)->length = v; if (CAT(s)->built) refresh(CAT(s)); }
API float Catenary2D_GetShapeOverlapPercentage_private(P s) { return CAT(s)->overlap; }
API void Catenary2D_SetShapeOverlapPercentage_private(P s, float v) { LOCK; CAT(s)->overlap = v; if (CAT(s)->built) refresh(CAT(s)); }
API void Catenary2D_SetAnchors_private(P s, const V2 *a, const V2 *b) { LOCK; CAT(s)->anchorA = *a; CAT(s)->anchorB = *b; if (CAT(s)->built) refresh(CAT(s)); }
API void Catenary2D_CreateBodies_private(P s) { LOCK; g_suppressEnds = true; buildCatenary(CAT(s)); g_suppressEnds = false; }
API int Catenary2D_GetSliceCount(P s) {
	LOCK;
	Catenary *k = CAT(s);
	return k->segments.empty() ? 0 : 1 + (int)std::count(k->links.begin(), k->links.end(), nullptr);
}
API int Catenary2D_GetSliceEnd(P s, int slice) {
	LOCK;
	Catenary *k = CAT(s);
	for (size_t i = 0; i < k->segments.size(); i++)
		if (i + 1 == k->segments.size() || !k->links[i])
			if (slice-- == 0) return (int)i;
	return -1;
}
API void Catenary2D_SliceAtNearest(P s, const V2 *pos) {
	LOCK;
	Catenary *k = CAT(s);
	int best = -1;
	float bestD = FLT_MAX;
	for (size_t i = 0; i < k->links.size(); i++)
		if (k->links[i]) {
			float d = b2DistanceSquared(k->links[i]->GetAnchorA(), toB(*pos));
			if (d < bestD) { bestD = d; best = (int)i; }
		}
	if (best >= 0) world()->DestroyJoint(k->links[best]), k->links[best] = nullptr;
}
API void Catenary2D_AttachToNearest(P s, const V2 *pos, P body) {
	LOCK;
	Catenary *k = CAT(s);
	int i = nearestSegment(k, *pos);
	if (i < 0 || !g_bodies.count(body)) return;
	k->attachments.push_back(nullptr);
	revolute(k->segments[i], BODY(body), k->segments[i]->GetPosition(), k->collideConnected, &k->attachments.back());
}

// ---------------------------------------------------------------------------------------------------------------
// Joints: settings are kept on the handle and the Box2D joint is (re)built when the C# side creates it.
enum JointKind { HINGE, SLIDER, SPRING, TARGET };
struct Joint {
	JointKind kind;
	V2 anchor{0, 0}, connectedAnchor{0, 0}, target{0, 0};
	bool connectedAnchorSet = false, targetSet = false, collide = false, useMotor = false, useLimits = false;
	Motor2D motor{0, 0};
	Limits2D limits{0, 0};
	float dampingRatio = 0, frequency = 1, distance = 0, maxForce = 1000;
	Body *a = nullptr, *b = nullptr;
	b2Joint *j = nullptr;
	explicit Joint(JointKind k) : kind(k) { if (k == TARGET) dampingRatio = 1, frequency = 5; }
};
#define JNT(s) ((Joint *)(s))
static void destroyJoint(Joint *J) { if (J->j) world()->DestroyJoint(J->j), J->j = nullptr; }
static void buildJoint(Joint *J) {
	destroyJoint(J);
	if (!J->a || !g_bodies.count(J->a) || (J->b && !g_bodies.count(J->b))) return;
	b2Body *A = J->a->b, *Bd = J->b ? J->b->b : g_ground;
	b2Vec2 la = toB(J->anchor);
	b2Vec2 lb = J->connectedAnchorSet ? toB(J->connectedAnchor) : Bd->GetLocalPoint(A->GetWorldPoint(la));
	float stiffness, damping;
	switch (J->kind) {
	case HINGE: {
		b2RevoluteJointDef d;
		d.bodyA = A, d.bodyB = Bd, d.localAnchorA = la, d.localAnchorB = lb;
		d.referenceAngle = Bd->GetAngle() - A->GetAngle();
		d.enableLimit = J->useLimits, d.lowerAngle = J->limits.lower, d.upperAngle = J->limits.upper;
		d.enableMotor = J->useMotor, d.maxMotorTorque = J->motor.maxMotorForce, d.motorSpeed = J->motor.motorSpeed;
		d.collideConnected = J->collide;
		d.userData.pointer = (uintptr_t)&J->j;
		J->j = world()->CreateJoint(&d);
		break;
	}
	case SLIDER: {
		b2PrismaticJointDef d;
		d.bodyA = A, d.bodyB = Bd, d.localAnchorA = la, d.localAnchorB = lb, d.localAxisA = b2Vec2(1, 0);
		d.referenceAngle = Bd->GetAngle() - A->GetAngle();
		d.enableLimit = J->useLimits, d.lowerTranslation = J->limits.lower * g_scale, d.upperTranslation = J->limits.upper * g_scale;
		d.enableMotor = J->useMotor, d.maxMotorForce = J->motor.maxMotorForce * g_scale, d.motorSpeed = J->motor.motorSpeed * g_scale;
		d.collideConnected = J->collide;
		d.userData.pointer = (uintptr_t)&J->j;
		J->j = world()->CreateJoint(&d);
		break;
	}
	case SPRING: {
		b2DistanceJointDef d;
		d.bodyA = A, d.bodyB = Bd, d.localAnchorA = la, d.localAnchorB = lb;
		if (J->distance <= 0) J->distance = b2Distance(A->GetWorldPoint(la), Bd->GetWorldPoint(lb)) / g_scale;
		d.length = J->distance * g_scale;
		if (J->frequency > 0) {
			b2LinearStiffness(stiffness, damping, J->frequency, J->dampingRatio, A, Bd);
			d.stiffness = stiffness, d.damping = damping;
		} else
			d.minLength = d.maxLength = d.length;
		d.collideConnected = J->collide;
		d.userData.pointer = (uintptr_t)&J->j;
		J->j = world()->CreateJoint(&d);
		break;
	}
	case TARGET: {
		b2MouseJointDef d;
		d.bodyA = g_ground, d.bodyB = A;
		d.target = A->GetWorldPoint(la);
		d.maxForce = J->maxForce * g_scale;
		b2LinearStiffness(stiffness, damping, J->frequency, J->dampingRatio, g_ground, A);
		d.stiffness = stiffness, d.damping = damping;
		d.collideConnected = J->collide;
		d.userData.pointer = (uintptr_t)&J->j;
		J->j = world()->CreateJoint(&d);
		if (J->targetSet) ((b2MouseJoint *)J->j)->SetTarget(toB(J->target));
		break;
	}
	}
}
static P newJoint(JointKind k) { LOCK; Joint *J = new Joint(k); g_joints.insert(J); return J; }
static void deleteJoint(P s) { LOCK; if (!g_joints.erase(s)) return; destroyJoint(JNT(s)); delete JNT(s); }
static void rebuildJoint(Joint *J) { if (J->j) buildJoint(J); }

API P HingeJoint2D_Construct() { return newJoint(HINGE); }
API P SliderJoint2D_Construct() { return newJoint(SLIDER); }
API P SpringJoint2D_Construct() { return newJoint(SPRING); }
API P TargetJoint2D_Construct() { return newJoint(TARGET); }
API void Joint2D_Destruct(P s) { deleteJoint(s); }
API void AnchoredJoint2D_Destruct(P s) { deleteJoint(s); }
API void HingeJoint2D_Destruct(P s) { deleteJoint(s); }
API void SliderJoint2D_Destruct(P s) { deleteJoint(s); }
API void SpringJoint2D_Destruct(P s) { deleteJoint(s); }
API void TargetJoint2D_Destruct(P s) { deleteJoint(s); }

API B Joint2D_GetEnableCollision(P s) { return JNT(s)->collide; }
API void Joint2D_SetEnableCollision(P s, B v) { LOCK; JNT(s)->collide = v; rebuildJoint(JNT(s)); }
API void Joint2D_GetReactionForce(P s, float timeStep, V2 *r) {
	LOCK;
	*r = JNT(s)->j && timeStep > 0 ? fromB(JNT(s)->j->GetReactionForce(1 / timeStep)) : V2{0, 0};
}
API float Joint2D_GetReactionTorque(P s, float timeStep) { LOCK; return JNT(s)->j && timeStep > 0 ? JNT(s)->j->GetReactionTorque(1 / timeStep) : 0; }

API void AnchoredJoint2D_CreateJointBetweenBodies_private(P s, P anchored, P connected) {
	LOCK;
	JNT(s)->a = (Body *)anchored;
	JNT(s)->b = (Body *)connected;
	buildJoint(JNT(s));
}
API void AnchoredJoint2D_GetAnchor(P s, V2 *r) { *r = JNT(s)->anchor; }
API void AnchoredJoint2D_SetAnchor(P s, const V2 *v) { LOCK; JNT(s)->anchor = *v; rebuildJoint(JNT(s)); }
API void AnchoredJoint2D_GetConnectedAnchor(P s, V2 *r) {
	LOCK;
	Joint *J = JNT(s);
	if (!J->connectedAnchorSet && J->j) *r = fromB(J->b ? J->b->b->GetLocalPoint(J->j->GetAnchorB()) : J->j->GetAnchorB());
	else *r = J->connectedAnchor;
}
API void AnchoredJoint2D_SetConnectedAnchor(P s, const V2 *v) { LOCK; JNT(s)->connectedAnchor = *v; JNT(s)->connectedAnchorSet = true; rebuildJoint(JNT(s)); }

#define HINGE_J(s) ((b2RevoluteJoint *)JNT(s)->j)
API B HingeJoint2D_GetUseMotor(P s) { return JNT(s)->useMotor; }
API void HingeJoint2D_SetUseMotor(P s, B v) { LOCK; JNT(s)->useMotor = v; if (HINGE_J(s)) HINGE_J(s)->EnableMotor(v); }
API Motor2D HingeJoint2D_GetMotor(P s) { return JNT(s)->motor; }
API void HingeJoint2D_SetMotor(P s, Motor2D m) {
	LOCK;
	JNT(s)->motor = m;
	if (HINGE_J(s)) HINGE_J(s)->SetMaxMotorTorque(m.maxMotorForce), HINGE_J(s)->SetMotorSpeed(m.motorSpeed);
}
API B HingeJoint2D_GetUseLimits(P s) { return JNT(s)->useLimits; }
API void HingeJoint2D_SetUseLimits(P s, B v) { LOCK; JNT(s)->useLimits = v; if (HINGE_J(s)) HINGE_J(s)->EnableLimit(v); }
API Limits2D HingeJoint2D_GetLimits(P s) { return JNT(s)->limits; }
API void HingeJoint2D_SetLimits(P s, Limits2D l) { LOCK; JNT(s)->limits = l; if (HINGE_J(s)) HINGE_J(s)->SetLimits(l.lower, std::max(l.lower, l.upper)); }
API float HingeJoint2D_GetReferenceAngle_private(P s) { LOCK; return HINGE_J(s) ? HINGE_J(s)->GetReferenceAngle() : 0; }
API float HingeJoint2D_GetMotorTorque(P s, float timeStep) { LOCK; return HINGE_J(s) && timeStep > 0 ? HINGE_J(s)->GetMotorTorque(1 / timeStep) : 0; }
API float HingeJoint2D_GetJointAngle_private(P s) { LOCK; return HINGE_J(s) ? HINGE_J(s)->GetJointAngle() : 0; }
API float HingeJoint2D_GetJointSpeed(P s) { LOCK; return HINGE_J(s) ? HINGE_J(s)->GetJointSpeed() : 0; }

#define SLIDER_J(s) ((b2PrismaticJoint *)JNT(s)->j)
API B SliderJoint2D_GetUseMotor(P s) { return JNT(s)->useMotor; }
API void SliderJoint2D_SetUseMotor(P s, B v) { LOCK; JNT(s)->useMotor = v; if (SLIDER_J(s)) SLIDER_J(s)->EnableMotor(v); }
API Motor2D SliderJoint2D_GetMotor(P s) { return JNT(s)->motor; }
API void SliderJoint2D_SetMotor(P s, Motor2D m) {
	LOCK;
	JNT(s)->motor = m;
	if (SLIDER_J(s)) SLIDER_J(s)->SetMaxMotorForce(m.maxMotorForce * g_scale), SLIDER_J(s)->SetMotorSpeed(m.motorSpeed * g_scale);
}
API B SliderJoint2D_GetUseLimits(P s) { return JNT(s)->useLimits; }
API void SliderJoint2D_SetUseLimits(P s, B v) { LOCK; JNT(s)->useLimits = v; if (SLIDER_J(s)) SLIDER_J(s)->EnableLimit(v); }
API Limits2D SliderJoint2D_GetLimits(P s) { return JNT(s)->limits; }
API void SliderJoint2D_SetLimits(P s, Limits2D l) {
	LOCK;
	JNT(s)->limits = l;
	if (SLIDER_J(s)) SLIDER_J(s)->SetLimits(l.lower * g_scale, std::max(l.lower, l.upper) * g_scale);
}
API float SliderJoint2D_GetReferenceAngle_private(P s) { LOCK; return SLIDER_J(s) ? SLIDER_J(s)->GetReferenceAngle() : 0; }
API float SliderJoint2D_GetMotorForce(P s, float timeStep) { LOCK; return SLIDER_J(s) && timeStep > 0 ? SLIDER_J(s)->GetMotorForce(1 / timeStep) / g_scale : 0; }
API float SliderJoint2D_GetJointTranslation(P s) { LOCK; return SLIDER_J(s) ? SLIDER_J(s)->GetJointTranslation() / g_scale : 0; }
API float SliderJoint2D_GetJointSpeed(P s) { LOCK; return SLIDER_J(s) ? SLIDER_J(s)->GetJointSpeed() / g_scale : 0; }

API float SpringJoint2D_GetDampingRatio(P s) { return JNT(s)->dampingRatio; }
API void SpringJoint2D_SetDampingRatio(P s, float v) { LOCK; JNT(s)->dampingRatio = v; rebuildJoint(JNT(s)); }
API float SpringJoint2D_GetFrequency(P s) { return JNT(s)->frequency; }
API void SpringJoint2D_SetFrequency(P s, float v) { LOCK; JNT(s)->frequency = v; rebuildJoint(JNT(s)); }
API float SpringJoint2D_GetDistance(P s) { return JNT(s)->distance; }
API void SpringJoint2D_SetDistance(P s, float v) { LOCK; JNT(s)->distance = v; rebuildJoint(JNT(s)); }

API void TargetJoint2D_CreateJointOnBody(P s, P body) { LOCK; JNT(s)->a = (Body *)body; JNT(s)->b = nullptr; buildJoint(JNT(s)); }
API void TargetJoint2D_GetAnchor(P s, V2 *r) { *r = JNT(s)->anchor; }
API void TargetJoint2D_SetAnchor(P s, const V2 *v) { LOCK; JNT(s)->anchor = *v; rebuildJoint(JNT(s)); }
API float TargetJoint2D_GetDumpingRatio(P s) { return JNT(s)->dampingRatio; }
API void TargetJoint2D_SetDumpingRatio(P s, float v) { LOCK; JNT(s)->dampingRatio = v; rebuildJoint(JNT(s)); }
API float TargetJoint2D_GetFrequency(P s) { return JNT(s)->frequency; }
API void TargetJoint2D_SetFrequency(P s, float v) { LOCK; JNT(s)->frequency = v; rebuildJoint(JNT(s)); }
API float TargetJoint2D_GetMaxForce(P s) { return JNT(s)->maxForce; }
API void TargetJoint2D_SetMaxForce(P s, float v) { LOCK; JNT(s)->maxForce = v; if (JNT(s)->j) ((b2MouseJoint *)JNT(s)->j)->SetMaxForce(v * g_scale); }
API void TargetJoint2D_GetTarget(P s, V2 *r) {
	LOCK;
	*r = JNT(s)->targetSet || !JNT(s)->j ? JNT(s)->target : fromB(((b2MouseJoint *)JNT(s)->j)->GetTarget());
}
API void TargetJoint2D_SetTarget(P s, const V2 *v) {
	LOCK;
	JNT(s)->target = *v;
	JNT(s)->targetSet = true;
	if (JNT(s)->j) ((b2MouseJoint *)JNT(s)->j)->SetTarget(toB(*v));
}

// World scale changed by factor k: move bodies, rebuild shapes and joints.
static void rescaleWorld(float k) {
	world()->SetGravity(toB(g_gravity));
	for (void *p : g_bodies) {
		b2Body *b = ((Body *)p)->b;
		b->SetTransform(k * b->GetPosition(), b->GetAngle());
		b->SetLinearVelocity(k * b->GetLinearVelocity());
	}
	g_suppressEnds = true;
	for (void *p : g_colliders) {
		Collider *c = (Collider *)p;
		if (c->kind == CATENARY ? c->built : c->body != nullptr) buildFixtures(c);
	}
	g_suppressEnds = false;
	for (void *p : g_joints) rebuildJoint((Joint *)p);
}
