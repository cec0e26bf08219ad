// BATS++ - form finding by the natural force density method (FormFinding).
// Each iteration turns the prescribed stresses into force densities in the current geometry and
// solves the linear force density equations K x = f (K the weighted graph Laplacian) for the free
// coordinates; supported nodes are handled in an orthonormal per-node basis whose first nfix axes
// are the fixed directions, so rotated supports and rollers work.
#include "common.h"
#include <algorithm>
#include <vector>

namespace {

struct Edge { int i, j; double q; };

struct FFState {
    int n = 0;
    std::vector<Vec3> x0, x;    // initial and current coordinates
    std::vector<Vec3> ax;       // 3 axes per node: fixed directions first, then free ones
    std::vector<int> nfix;      // number of fixed directions per node
    std::vector<Edge> edges;    // force densities in the current geometry
    std::vector<Vec3> f;        // nodal loads in the current geometry

    // Removes the fixed components of v at node i.
    Vec3 free_part(int i, Vec3 v) const {
        for (int k = 0; k < nfix[i]; ++k) v -= ax[3 * i + k] * dot(ax[3 * i + k], v);
        return v;
    }
    void apply_K(const std::vector<Vec3>& v, std::vector<Vec3>& out) const {
        out.assign(v.size(), Vec3());
        for (const Edge& e : edges) {
            Vec3 d = (v[e.i] - v[e.j]) * e.q;
            out[e.i] += d; out[e.j] -= d;
        }
    }
};

bool node_ok(int id, int n) { return id >= 0 && id < n; }

// Edge force densities of a triangle a, b, c carrying the stress s (material frame e1, e2)
// with thickness t: s = sum a_e e_e (x) e_e, q_e = t A a_e / L_e^2.
void triangle_densities(FFState& m, const int v[3], const Vec3& e1ref, const double s[3], double t) {
    const Vec3 &p0 = m.x[v[0]], &p1 = m.x[v[1]], &p2 = m.x[v[2]];
    Vec3 nn = cross(p1 - p0, p2 - p0);
    double A = 0.5 * norm(nn);
    if (A <= 0) return;
    Vec3 n = nn / (2 * A);
    Vec3 e1 = unit(e1ref - n * dot(n, e1ref)), e2 = cross(n, e1);  // frame in this triangle's plane
    const int ends[3][2] = {{v[0], v[1]}, {v[1], v[2]}, {v[2], v[0]}};
    double M[3][3], L2[3];
    for (int e = 0; e < 3; ++e) {
        Vec3 d = m.x[ends[e][1]] - m.x[ends[e][0]];
        L2[e] = dot(d, d);
        double c = dot(d, e1), sn = dot(d, e2);
        M[0][e] = c * c / L2[e]; M[1][e] = sn * sn / L2[e]; M[2][e] = c * sn / L2[e];
    }
    auto det3 = [](double a[3][3]) {
        return a[0][0] * (a[1][1] * a[2][2] - a[1][2] * a[2][1]) - a[0][1] * (a[1][0] * a[2][2] - a[1][2] * a[2][0]) +
               a[0][2] * (a[1][0] * a[2][1] - a[1][1] * a[2][0]);
    };
    double D = det3(M);
    if (!(std::fabs(D) > 1e-12)) return;  // degenerate triangle
    for (int e = 0; e < 3; ++e) {  // Cramer's rule for a_e
        double Me[3][3];
        for (int r = 0; r < 3; ++r)
            for (int c = 0; c < 3; ++c) Me[r][c] = c == e ? s[r] : M[r][c];
        m.edges.push_back({ends[e][0], ends[e][1], t * A * det3(Me) / D / L2[e]});
    }
}

// Force densities and loads (point loads, pressure, self-weight) in the current geometry.
void assemble(FFState& m, const ElementParser* el, int Ne, const LoadParser* loads, int Nload, const Vec3& g) {
    m.edges.clear();
    m.f.assign(m.n, Vec3());
    for (int k = 0; k < Nload; ++k)
        if (node_ok(loads[k].node_id, m.n)) m.f[loads[k].node_id] += Vec3(loads[k].force_load);
    for (int k = 0; k < Ne; ++k) {
        const ElementParser& E = el[k];
        const int* id = E.node_ids;
        if (E.type == 0) {
            if (!node_ok(id[0], m.n) || !node_ok(id[1], m.n) || id[0] == id[1]) continue;
            double L = norm(m.x[id[1]] - m.x[id[0]]), A = E.cross_section[0];
            if (L > 0) m.edges.push_back({id[0], id[1], E.initial_stress[0] * A / L});
            Vec3 w = g * (0.5 * E.material[1] * A * L);
            m.f[id[0]] += w; m.f[id[1]] += w;
        } else if (E.type == 1) {
            int nv = id[3] == -1 ? 3 : 4;
            bool ok = true;
            for (int j = 0; j < nv; ++j) ok = ok && node_ok(id[j], m.n);
            if (!ok) continue;
            Vec3 e1, e2, n;  // element material frame from its first triangle
            membrane_frame(m.x[id[0]], m.x[id[1]], m.x[id[2]], E.element_data[0], e1, e2, n);
            double t = E.cross_section[0], area = 0;
            for (int tri = 0; tri < nv - 2; ++tri) {
                int v[3] = {id[0], id[1 + tri], id[2 + tri]};
                triangle_densities(m, v, e1, E.initial_stress, t);
                Vec3 nn = cross(m.x[v[1]] - m.x[v[0]], m.x[v[2]] - m.x[v[0]]);  // |nn| = 2 area
                area += 0.5 * norm(nn);
                for (int j = 0; j < 3; ++j) m.f[v[j]] += nn * (E.element_data[1] / 6);  // p area / 3 along n
            }
            Vec3 w = g * (E.material[5] * t * area / nv);
            for (int j = 0; j < nv; ++j) m.f[id[j]] += w;
        }  // beams (2, 3) and unknown types are skipped: their nodes arrive fixed
    }
}

// Out-of-balance force f - K x, free part at free directions (r) and whole (full).
void residual(const FFState& m, std::vector<Vec3>& full, std::vector<Vec3>& r) {
    m.apply_K(m.x, full);
    r.resize(m.n);
    for (int i = 0; i < m.n; ++i) { full[i] = m.f[i] - full[i]; r[i] = m.free_part(i, full[i]); }
}

double max_free_residual(const FFState& m, const std::vector<Vec3>& r) {
    double e = 0;
    for (int i = 0; i < m.n; ++i)
        if (m.nfix[i] < 3) e = std::max(e, norm(r[i]));
    return e;
}

// One force density step: Jacobi-preconditioned CG on (P K P) dx = P (f - K x), P the projection
// on the free directions. Returns false on breakdown or no convergence (singular model).
bool solve_step(FFState& m) {
    int n = m.n;
    std::vector<Vec3> full, r, z(n), p(n), Ap(n), dx(n);
    residual(m, full, r);
    std::vector<double> D(n, 0.0);
    double scale = 0;
    for (const Edge& e : m.edges) {
        D[e.i] += e.q; D[e.j] += e.q;
        scale += std::fabs(e.q) * norm(m.x[e.i] - m.x[e.j]);
    }
    for (int i = 0; i < n; ++i) { scale += norm(m.f[i]); if (D[i] == 0) D[i] = 1; else D[i] = std::fabs(D[i]); }
    auto dotv = [n](const std::vector<Vec3>& a, const std::vector<Vec3>& b) {
        double s = 0;
        for (int i = 0; i < n; ++i) s += dot(a[i], b[i]);
        return s;
    };
    for (int i = 0; i < n; ++i) p[i] = z[i] = r[i] / D[i];
    double rz = dotv(r, z), tol = 1e-12 * scale;
    int maxit = 10 * n + 100;
    for (int k = 0; k < maxit && std::sqrt(dotv(r, r)) > tol; ++k) {
        m.apply_K(p, Ap);
        for (int i = 0; i < n; ++i) Ap[i] = m.free_part(i, Ap[i]);
        double pAp = dotv(p, Ap);
        if (!std::isfinite(pAp) || std::fabs(pAp) <= 1e-300) return false;
        double a = rz / pAp;
        for (int i = 0; i < n; ++i) { dx[i] += p[i] * a; r[i] -= Ap[i] * a; z[i] = r[i] / D[i]; }
        double rz1 = dotv(r, z), b = rz1 / rz;
        rz = rz1;
        for (int i = 0; i < n; ++i) p[i] = z[i] + p[i] * b;
    }
    double rn = std::sqrt(dotv(r, r));
    if (!std::isfinite(rn) || rn > 1e-8 * scale) return false;
    for (int i = 0; i < n; ++i) m.x[i] += dx[i];
    return true;
}

}  // namespace

extern "C" void FormFinding(ElementParser* elements, NodeParser* nodes, SupportParser* supports, LoadParser* loads,
                            double* gravity, OptionsParser* options, int* Nelements, int Nsupports, int Nnodes,
                            int Nload, ElementResultParser* element_results, ReactionParser* reactions,
                            NodeResultParser* node_results, double* maxDisp) {
    int Ne = Nelements ? Nelements[0] + Nelements[1] + Nelements[2] : 0;
    Vec3 g = gravity ? Vec3(gravity) : Vec3();
    FFState m;
    m.n = std::max(Nnodes, 0);
    for (int i = 0; i < m.n; ++i) m.x0.push_back(Vec3(nodes[i].coord));
    m.x = m.x0;
    m.nfix.assign(m.n, 0);
    m.ax.resize(3 * m.n);

    // Fixed directions (orthonormalised) with their target position x0 + pre_displacement.
    for (int s = 0; s < Nsupports; ++s) {
        int i = supports[s].node_id;
        if (!node_ok(i, m.n)) continue;
        Vec3 axes[3], target = m.x0[i] + Vec3(supports[s].pre_displacement);
        support_axes(supports[s], axes);
        for (int k = 0; k < 3 && m.nfix[i] < 3; ++k) {
            if (!supports[s].conditions[k]) continue;
            Vec3 d = m.free_part(i, axes[k]);
            if (norm(d) < 1e-6) continue;  // already fixed
            Vec3 u = unit(d);
            m.x[i] += u * dot(u, target - m.x[i]);
            m.ax[3 * i + m.nfix[i]++] = u;
        }
    }
    for (int i = 0; i < m.n; ++i) {  // complete each basis with free directions
        int c = m.nfix[i];
        const Vec3 E[3] = {{1, 0, 0}, {0, 1, 0}, {0, 0, 1}};
        for (int k = 0; k < 3 && c < 3; ++k) {
            Vec3 d = E[k];
            for (int j = 0; j < c; ++j) d -= m.ax[3 * i + j] * dot(m.ax[3 * i + j], d);
            if (norm(d) > 0.5) m.ax[3 * i + c++] = unit(d);
        }
    }

    int iters = std::max(options ? options->max_iterations : 1, 1), done = 0;
    bool failed = false;
    for (; done < iters; ++done) {
        assemble(m, elements, Ne, loads, Nload, g);
        std::vector<Vec3> keep = m.x;
        if (!solve_step(m)) { m.x = keep; failed = true; break; }
    }

    // Final geometry: residual, reactions and results.
    assemble(m, elements, Ne, loads, Nload, g);
    std::vector<Vec3> full, r;
    residual(m, full, r);
    double err = max_free_residual(m, r);
    if (failed || !std::isfinite(err)) err = std::max(std::isfinite(err) ? err : 0.0, 1e10);
    if (options) { options->total_iterations = done; options->final_error = err; }

    std::vector<bool> given(m.n, false);
    for (int s = 0; s < Nsupports; ++s) {
        ReactionParser& R = reactions[s];
        R.node_id = supports[s].node_id;
        std::fill(R.reactions, R.reactions + 6, 0.0);
        int i = supports[s].node_id;
        if (!node_ok(i, m.n) || given[i]) continue;  // a node's reaction goes to its first support
        given[i] = true;
        (-(full[i] - r[i])).store(R.reactions);  // support force = -(f - K x) along fixed directions
    }
    double md = 0;
    for (int i = 0; i < m.n; ++i) {
        NodeResultParser& N = node_results[i];
        N.node_id = nodes[i].node_id;
        m.x[i].store(N.current_coord);
        (m.x[i] - m.x0[i]).store(N.displacement);
        std::fill(N.rotation, N.rotation + 3, 0.0);
        md = std::max(md, norm(m.x[i] - m.x0[i]));
    }
    if (maxDisp) *maxDisp = md;
    for (int k = 0; k < Ne; ++k) {
        ElementResultParser& R = element_results[k];
        R.element_id = elements[k].element_id;
        std::fill(R.stresses, R.stresses + 12, 0.0);
        std::fill(R.strains, R.strains + 12, 0.0);
        if (elements[k].type == 0) R.stresses[0] = elements[k].initial_stress[0];
        if (elements[k].type == 1) std::copy(elements[k].initial_stress, elements[k].initial_stress + 3, R.stresses);
    }
}
