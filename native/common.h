// BATS++ - small geometry helpers shared by the solver's parts.
#pragma once
#include "bats.h"
#include <cmath>

struct Vec3 {
    double x = 0, y = 0, z = 0;
    Vec3() = default;
    Vec3(double a, double b, double c) : x(a), y(b), z(c) {}
    explicit Vec3(const double* p) : x(p[0]), y(p[1]), z(p[2]) {}
    double& operator[](int i) { return i == 0 ? x : (i == 1 ? y : z); }
    double operator[](int i) const { return i == 0 ? x : (i == 1 ? y : z); }
    Vec3 operator+(const Vec3& o) const { return {x + o.x, y + o.y, z + o.z}; }
    Vec3 operator-(const Vec3& o) const { return {x - o.x, y - o.y, z - o.z}; }
    Vec3 operator-() const { return {-x, -y, -z}; }
    Vec3 operator*(double s) const { return {x * s, y * s, z * s}; }
    Vec3 operator/(double s) const { return {x / s, y / s, z / s}; }
    Vec3& operator+=(const Vec3& o) { x += o.x; y += o.y; z += o.z; return *this; }
    Vec3& operator-=(const Vec3& o) { x -= o.x; y -= o.y; z -= o.z; return *this; }
    void store(double* p) const { p[0] = x; p[1] = y; p[2] = z; }
};
inline Vec3 operator*(double s, const Vec3& v) { return v * s; }
inline double dot(const Vec3& a, const Vec3& b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
inline Vec3 cross(const Vec3& a, const Vec3& b) {
    return {a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x};
}
inline double norm(const Vec3& a) { return std::sqrt(dot(a, a)); }
inline Vec3 unit(const Vec3& a) { double n = norm(a); return n > 0 ? a / n : a; }

// Axes (rows X, Y, Z) in which a support's conditions hold: its plane when activate_plane is set
// and the axes span space, else the global axes (the Support component sends an all-zero plane).
inline void support_axes(const SupportParser& s, Vec3 axes[3]) {
    Vec3 a(s.support_plane), b(s.support_plane + 3), c(s.support_plane + 6);
    double na = norm(a), nb = norm(b), nc = norm(c);
    bool usable = s.activate_plane && na > 1e-12 && nb > 1e-12 && nc > 1e-12 &&
                  std::fabs(dot(cross(a, b), c)) > 1e-6 * na * nb * nc;
    if (usable) {
        axes[0] = a / na; axes[1] = b / nb; axes[2] = c / nc;
    } else {
        axes[0] = {1, 0, 0}; axes[1] = {0, 1, 0}; axes[2] = {0, 0, 1};
    }
}

// Material frame of a membrane triangle x0, x1, x2: the edge x0->x1 turned by the fiber angle
// about the normal (x1-x0)x(x2-x0); e2 = n x e1.
inline void membrane_frame(const Vec3& x0, const Vec3& x1, const Vec3& x2, double fiber_angle,
                           Vec3& e1, Vec3& e2, Vec3& n) {
    n = unit(cross(x1 - x0, x2 - x0));
    Vec3 t = unit(x1 - x0);
    e1 = t * std::cos(fiber_angle) + cross(n, t) * std::sin(fiber_angle);
    e2 = cross(n, e1);
}
