// BATS++ - rotations and the element parts: truss/cable, membrane triangle (CST), co-rotational beam.
#include "fea.h"
#include <algorithm>

namespace fea {

Mat3 Mat3::rows(const Vec3& r0, const Vec3& r1, const Vec3& r2) {
    Mat3 M;
    for (int j = 0; j < 3; ++j) { M.a[0][j] = r0[j]; M.a[1][j] = r1[j]; M.a[2][j] = r2[j]; }
    return M;
}

Mat3 operator*(const Mat3& A, const Mat3& B) {
    Mat3 C;
    for (int i = 0; i < 3; ++i)
        for (int j = 0; j < 3; ++j)
            C.a[i][j] = A.a[i][0] * B.a[0][j] + A.a[i][1] * B.a[1][j] + A.a[i][2] * B.a[2][j];
    return C;
}

Vec3 operator*(const Mat3& A, const Vec3& v) { return {dot(A.row(0), v), dot(A.row(1), v), dot(A.row(2), v)}; }

Mat3 transpose(const Mat3& A) { return Mat3::rows(A.col(0), A.col(1), A.col(2)); }

Mat3 rot_exp(const Vec3& w) {
    double t2 = dot(w, w), t = std::sqrt(t2);
    double a = t < 1e-6 ? 1 - t2 / 6 : std::sin(t) / t;
    double b = t < 1e-6 ? 0.5 - t2 / 24 : (1 - std::cos(t)) / t2;
    Mat3 R;  // I + a S + b S^2, S v = w x v
    for (int j = 0; j < 3; ++j) {
        Vec3 e;
        e[j] = 1;
        Vec3 s = cross(w, e), s2 = cross(w, s);
        for (int i = 0; i < 3; ++i) R.a[i][j] = e[i] + a * s[i] + b * s2[i];
    }
    return R;
}

// Unit quaternion (w, v) of a rotation matrix with w >= 0.
static void quaternion(const Mat3& R, double& w, Vec3& v) {
    const auto& a = R.a;
    double tr = a[0][0] + a[1][1] + a[2][2];
    if (tr > 0) {
        double s = 2 * std::sqrt(tr + 1);
        w = s / 4;
        v = Vec3(a[2][1] - a[1][2], a[0][2] - a[2][0], a[1][0] - a[0][1]) / s;
    } else {
        int i = (a[0][0] >= a[1][1] && a[0][0] >= a[2][2]) ? 0 : (a[1][1] >= a[2][2] ? 1 : 2);
        int j = (i + 1) % 3, k = (i + 2) % 3;
        double s = 2 * std::sqrt(1 + a[i][i] - a[j][j] - a[k][k]);
        w = (a[k][j] - a[j][k]) / s;
        v[i] = s / 4;
        v[j] = (a[j][i] + a[i][j]) / s;
        v[k] = (a[k][i] + a[i][k]) / s;
    }
    if (w < 0) { w = -w; v = -v; }
}

Vec3 rot_log(const Mat3& R) {
    double w;
    Vec3 v;
    quaternion(R, w, v);
    double s = norm(v);
    return s < 1e-12 ? v * 2.0 : v * (2 * std::atan2(s, w) / s);
}

Vec3 rot_tan(const Mat3& R) {
    double w;
    Vec3 v;
    quaternion(R, w, v);
    return v * (2 / std::max(w, 1e-12));
}

int part_dofs(const Part& p) { return p.nn * (p.kind == 2 ? 6 : 3); }

static void truss_forces(const Part& p, const Vec3* x, double* fe, PartResult* out) {
    Vec3 d = x[1] - x[0];
    double L = norm(d), eps = (L - p.L0) / p.L0;
    double N = p.N0 + p.EA * eps;
    if (p.cable && N < 0) N = 0;
    Vec3 f = L > 0 ? d * (N / L) : Vec3();
    f.store(fe);
    (-f).store(fe + 3);
    if (out) {
        out->stress[0] = p.A > 0 ? N / p.A : 0;
        out->strain[0] = eps;
    }
}

// Wrinkling: a compressive principal stress is dropped (taut / wrinkled / slack).
static void wrinkle(double S[3]) {
    double a = 0.5 * (S[0] + S[1]), b = std::hypot(0.5 * (S[0] - S[1]), S[2]);
    double s1 = a + b, s2 = a - b;
    if (s2 >= 0) return;
    if (s1 <= 0) { S[0] = S[1] = S[2] = 0; return; }
    double phi = 0.5 * std::atan2(2 * S[2], S[0] - S[1]), c = std::cos(phi), s = std::sin(phi);
    S[0] = s1 * c * c; S[1] = s1 * s * s; S[2] = s1 * c * s;
}

static void membrane_forces(const Part& p, const Vec3* x, double lam, double* fe, PartResult* out) {
    Vec3 F1, F2;  // columns of the deformation gradient in the material frame
    for (int i = 0; i < 3; ++i) { F1 += x[i] * p.g[i][0]; F2 += x[i] * p.g[i][1]; }
    double E[3] = {0.5 * (dot(F1, F1) - 1), 0.5 * (dot(F2, F2) - 1), dot(F1, F2)};  // exx, eyy, gxy
    double S[3];
    for (int r = 0; r < 3; ++r) S[r] = p.S0[r] + p.D[r][0] * E[0] + p.D[r][1] * E[1] + p.D[r][2] * E[2];
    if (p.wrinkle) wrinkle(S);
    Vec3 fp = cross(x[1] - x[0], x[2] - x[0]) * (lam * p.p / 6);  // follower pressure, area/3 per node
    double k = p.A0 * p.t;
    for (int i = 0; i < 3; ++i) {
        double gx = p.g[i][0], gy = p.g[i][1];
        Vec3 f = fp - (F1 * (S[0] * gx + S[2] * gy) + F2 * (S[2] * gx + S[1] * gy)) * k;
        f.store(fe + 3 * i);
    }
    if (out)
        for (int r = 0; r < 3; ++r) { out->stress[r] = S[r]; out->strain[r] = E[r]; }
}

// Co-rotational 2-node beam: element frame from the chord and the mean of the nodal y axes, small
// local rotations at both ends, linear Euler-Bernoulli local stiffness.
static void beam_forces(const Part& p, const Vec3* x, const Mat3* R, double* fe, PartResult* out) {
    Vec3 d = x[1] - x[0];
    double l = norm(d);
    Vec3 r1 = d / l;
    Mat3 T[2] = {R[0] * p.E0, R[1] * p.E0};
    Vec3 q1 = T[0].col(1), q2 = T[1].col(1), q = (q1 + q2) * 0.5;
    Vec3 r3 = unit(cross(r1, q)), r2 = cross(r3, r1);
    Mat3 RrT = Mat3::rows(r1, r2, r3);
    Vec3 th[2] = {rot_log(RrT * T[0]), rot_log(RrT * T[1])};
    double u = l - p.L0, N = p.N0 + p.EA * u / p.L0;
    double tw = (th[1].x - th[0].x) / p.L0;
    Vec3 m[2] = {{-p.GIt * tw, p.EIy / p.L0 * (4 * th[0].y + 2 * th[1].y), p.EIz / p.L0 * (4 * th[0].z + 2 * th[1].z)},
                 {p.GIt * tw, p.EIy / p.L0 * (2 * th[0].y + 4 * th[1].y), p.EIz / p.L0 * (2 * th[0].z + 4 * th[1].z)}};
    // mu = Ts^-T m: conjugate of the spatial spin of the local rotation
    Vec3 mu[2];
    for (int i = 0; i < 2; ++i) {
        double t2 = dot(th[i], th[i]), t = std::sqrt(t2);
        double c = t < 1e-4 ? 1.0 / 12 + t2 / 720 : (1 - 0.5 * t / std::tan(0.5 * t)) / t2;
        mu[i] = m[i] + cross(th[i], m[i]) * 0.5 + cross(th[i], cross(th[i], m[i])) * c;
    }
    Vec3 M = mu[0] + mu[1];
    double qx = dot(q, r1), qy = dot(q, r2);
    Vec3 g = (r3 * (M.y + M.x * qx / qy) - r2 * M.z) / l;
    Vec3 f2 = r1 * N + g;
    Mat3 Rr = transpose(RrT);
    Vec3 w1 = Rr * mu[0] - cross(q1, r3) * (M.x / (2 * qy));
    Vec3 w2 = Rr * mu[1] - cross(q2, r3) * (M.x / (2 * qy));
    f2.store(fe);  // fe = -internal force
    (-w1).store(fe + 3);
    (-f2).store(fe + 6);
    (-w2).store(fe + 9);
    if (out) {
        // section resultants on the positive face: N, V from the end moments, M linear along the segment
        Vec3 V(N, -(m[0].z + m[1].z) / l, (m[0].y + m[1].y) / l);
        for (int k = 0; k < 2; ++k) {
            double r = p.gp[k];
            if (r < 0) continue;
            Vec3 Ms = m[0] * (r - 1) + m[1] * r;
            double* s = out->stress + 6 * k;
            double* e = out->strain + 6 * k;
            V.store(s);
            Ms.store(s + 3);
            e[0] = u / p.L0;
            e[1] = p.GA > 0 ? V.y / p.GA : 0;
            e[2] = p.GA > 0 ? V.z / p.GA : 0;
            e[3] = tw;
            e[4] = p.EIy > 0 ? Ms.y / p.EIy : 0;
            e[5] = p.EIz > 0 ? Ms.z / p.EIz : 0;
        }
    }
}

void part_forces(const Part& p, const Vec3* x, const Mat3* R, double lam, double* fe, PartResult* out) {
    if (p.kind == 0) truss_forces(p, x, fe, out);
    else if (p.kind == 1) membrane_forces(p, x, lam, fe, out);
    else beam_forces(p, x, R, fe, out);
}

void part_tangent(const Part& p, const Vec3* x, const Mat3* R, double lam, double* K) {
    int nd = part_dofs(p), per = nd / p.nn;
    Vec3 xs[3];
    Mat3 Rs[3];
    std::copy(x, x + p.nn, xs);
    if (p.kind == 2) std::copy(R, R + p.nn, Rs);
    double fp[18], fm[18];
    for (int j = 0; j < nd; ++j) {
        int node = j / per, c = j % per;
        double h = c < 3 ? 1e-5 * p.size : 1e-5;
        for (int sgn = 1; sgn >= -1; sgn -= 2) {
            if (c < 3) xs[node][c] = x[node][c] + sgn * h;
            else { Vec3 w; w[c - 3] = sgn * h; Rs[node] = rot_exp(w) * R[node]; }
            part_forces(p, xs, Rs, lam, sgn > 0 ? fp : fm, nullptr);
        }
        if (c < 3) xs[node][c] = x[node][c];
        else Rs[node] = R[node];
        for (int i = 0; i < nd; ++i) K[i * nd + j] = -(fp[i] - fm[i]) / (2 * h);
    }
}

}  // namespace fea
