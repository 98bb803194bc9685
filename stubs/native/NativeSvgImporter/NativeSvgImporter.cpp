// Stand-in for the engine's NativeSvgImporter library: a small reader of <path d>, <polygon> and <polyline> outlines
// (one shape an element, one path a subpath; curves flattened, arcs as straight lines, SVG coordinates kept as they are).
#include <cctype>
#include <cstdint>
#include <cstdlib>
#include <cstring>
#include <string>
#include <vector>
#include "native_string.h"

#define API extern "C" __attribute__((visibility("default")))
struct Pt { float x, y; };
struct Shape { std::vector<std::vector<Pt>> paths; bool closed = false; };
struct Loader { std::vector<Shape> shapes; };

static bool number(const char *&s, float &v) {
	while (*s && (isspace((unsigned char)*s) || *s == ',')) s++;
	char *end;
	v = strtof(s, &end);
	if (end == s) return false;
	s = end;
	return true;
}
static std::string attribute(const std::string &tag, const char *name) {
	size_t p = 0;
	while ((p = tag.find(name, p)) != std::string::npos) {
		size_t q = p + strlen(name);
		bool word = p > 0 && isspace((unsigned char)tag[p - 1]);
		while (q < tag.size() && isspace((unsigned char)tag[q])) q++;
		if (word && q < tag.size() && tag[q] == '=') {
			size_t open = tag.find_first_of("\"'", q), close = open == std::string::npos ? open : tag.find(tag[open], open + 1);
			if (close != std::string::npos) return tag.substr(open + 1, close - open - 1);
		}
		p = q;
	}
	return "";
}
static void bezier(std::vector<Pt> &out, Pt p0, Pt c1, Pt c2, Pt p1) {
	for (int i = 1; i <= 8; i++) {
		float t = i / 8.f, u = 1 - t;
		out.push_back({u * u * u * p0.x + 3 * u * u * t * c1.x + 3 * u * t * t * c2.x + t * t * t * p1.x,
		               u * u * u * p0.y + 3 * u * u * t * c1.y + 3 * u * t * t * c2.y + t * t * t * p1.y});
	}
}
static Shape parsePath(const char *s) {
	Shape shape;
	Pt cur{0, 0}, start{0, 0}, ctrl{0, 0};
	char cmd = 0, prev = 0;
	float v[7];
	static const char *kCommands = "MmLlHhVvCcSsQqTtAaZz";
	static const int kArgs[] = {2, 2, 2, 2, 1, 1, 1, 1, 6, 6, 4, 4, 4, 4, 2, 2, 7, 7, 0, 0};
	for (;;) {
		while (*s && (isspace((unsigned char)*s) || *s == ',')) s++;
		if (!*s) break;
		if (isalpha((unsigned char)*s)) {
			if (!strchr(kCommands, *s)) break;
			cmd = *s++;
		} else if (!cmd) break;
		int n = kArgs[strchr(kCommands, cmd) - kCommands];
		for (int i = 0; i < n; i++) if (!number(s, v[i])) return shape;
		bool rel = islower((unsigned char)cmd);
		Pt o = rel ? cur : Pt{0, 0};
		auto &path = shape.paths;
		switch (toupper((unsigned char)cmd)) {
		case 'M': cur = start = {o.x + v[0], o.y + v[1]}; path.push_back({cur}); cmd = rel ? 'l' : 'L'; break;
		case 'L': cur = {o.x + v[0], o.y + v[1]}; break;
		case 'H': cur.x = o.x + v[0]; break;
		case 'V': cur.y = o.y + v[0]; break;
		case 'A': cur = {o.x + v[5], o.y + v[6]}; break;
		case 'Z': cur = start; shape.closed = true; break;
		case 'C': case 'S': case 'Q': case 'T': {
			char up = toupper((unsigned char)cmd), pu = toupper((unsigned char)prev);
			bool smooth = up == 'S' || up == 'T', follows = (up == 'S' && (pu == 'C' || pu == 'S')) || (up == 'T' && (pu == 'Q' || pu == 'T'));
			Pt reflected = follows ? Pt{2 * cur.x - ctrl.x, 2 * cur.y - ctrl.y} : cur;
			Pt c1 = smooth ? reflected : Pt{o.x + v[0], o.y + v[1]};
			int k = up == 'C' ? 2 : up == 'T' ? 0 : 1;                // index of the end point's pair in v
			Pt end{o.x + v[2 * k], o.y + v[2 * k + 1]};
			Pt c2 = up == 'C' || up == 'S' ? Pt{o.x + v[2 * k - 2], o.y + v[2 * k - 1]} : c1;
			if (path.empty()) path.push_back({cur});
			if (up == 'Q' || up == 'T')                              // quadratic as cubic
				bezier(path.back(), cur, {cur.x + 2 * (c1.x - cur.x) / 3, cur.y + 2 * (c1.y - cur.y) / 3}, {end.x + 2 * (c1.x - end.x) / 3, end.y + 2 * (c1.y - end.y) / 3}, end);
			else
				bezier(path.back(), cur, c1, c2, end);
			ctrl = up == 'C' || up == 'S' ? c2 : c1;
			cur = end;
			prev = cmd;
			continue;
		}
		}
		if (path.empty()) path.push_back({});
		if (toupper((unsigned char)cmd) != 'Z' && (path.back().empty() || path.back().back().x != cur.x || path.back().back().y != cur.y)) path.back().push_back(cur);
		prev = cmd;
		if (toupper((unsigned char)cmd) == 'Z') cmd = 0;
	}
	return shape;
}

API void *SvgLoaderComponent_Construct() { return new Loader; }
API void SvgLoaderComponent_Destruct(void *self) { delete (Loader *)self; }
API void SvgLoaderComponent_Kill(void *self) { ((Loader *)self)->shapes.clear(); }
API void SvgLoaderComponent_Init(void *self, const char *xmlData) {
	Loader *l = (Loader *)self;
	l->shapes.clear();
	std::string xml = native_string_text(xmlData) ? native_string_text(xmlData) : "";
	for (size_t p = 0; (p = xml.find('<', p)) != std::string::npos; p++) {
		size_t e = xml.find('>', p);
		if (e == std::string::npos) break;
		std::string tag = xml.substr(p, e - p);
		Shape s;
		if (tag.compare(0, 5, "<path") == 0) s = parsePath(attribute(tag, "d").c_str());
		else if (tag.compare(0, 8, "<polygon") == 0 || tag.compare(0, 9, "<polyline") == 0) {
			std::string pts = attribute(tag, "points");
			const char *c = pts.c_str();
			Pt pt;
			s.paths.push_back({});
			while (number(c, pt.x) && number(c, pt.y)) s.paths.back().push_back(pt);
			s.closed = tag[5] == 'g';
		}
		for (size_t i = s.paths.size(); i-- > 0;) if (s.paths[i].size() < 2) s.paths.erase(s.paths.begin() + i);
		if (!s.paths.empty()) l->shapes.push_back(s);
	}
}
API int SvgLoaderComponent_GetShapeCount(void *self) { return (int)((Loader *)self)->shapes.size(); }
API int SvgLoaderComponent_GetPathCount(void *self, int shape) {
	auto &s = ((Loader *)self)->shapes;
	return shape >= 0 && shape < (int)s.size() ? (int)s[shape].paths.size() : 0;
}
API uint8_t SvgLoaderComponent_IsNotClosed(void *self, int shape) {
	auto &s = ((Loader *)self)->shapes;
	return shape >= 0 && shape < (int)s.size() && !s[shape].closed;
}
API int SvgLoaderComponent_GetPoints(void *self, int shape, int path, Pt *out, int maxPoints) {
	auto &s = ((Loader *)self)->shapes;
	if (shape < 0 || shape >= (int)s.size() || path < 0 || path >= (int)s[shape].paths.size()) return 0;
	auto &p = s[shape].paths[path];
	int n = (int)p.size() < maxPoints ? (int)p.size() : maxPoints;
	memcpy(out, p.data(), n * sizeof(Pt));
	return n;
}
