// BATS++ - residual, dynamic relaxation, Newton-Raphson and the iteration report.
#include "fea.h"
#include <algorithm>
#include <cfloat>
#include <charconv>
#include <queue>
#include <string>

namespace fea {

// Global DOF of each of the part's element DOFs.
static void part_map(const Model& m, const Part& p, int* idx) {
    int per = part_dofs(p) / p.nn;
    for (int a = 0; a < p.nn; ++a)
        for (int c = 0; c < per; ++c) idx[a * per + c] = m.base[p.n[a]] + c;
}

std::vector<double> residual(const Model& m, const State& s, double lam) {
    std::vector<double> r(m.ndof);
    for (int i = 0; i < m.ndof; ++i) r[i] = lam * m.load[i];
    double fe[18];
    int idx[18];
    Vec3 x[3];
    Mat3 R[3];
    for (const Part& p : m.parts) {
        gather(s, p, x, R);
        part_forces(p, x, R, lam, fe, nullptr);
        part_map(m, p, idx);
        for (int i = 0; i < part_dofs(p); ++i) r[idx[i]] += fe[i];
    }
    return r;
}

// Global axes -> support axes, three components at a time.
static void to_frame(const Model& m, std::vector<double>& v) {
    for (size_t n = 0; n < m.X0.size(); ++n)
        for (int b = 0; b < m.dofs((int)n); b += 3) {
            double* p = &v[m.base[n] + b];
            (m.frame[n] * Vec3(p)).store(p);
        }
}

// Residual in support axes with the fixed DOFs zeroed; returns its largest component.
static double free_residual(const Model& m, const State& s, double lam, std::vector<double>& r) {
    r = residual(m, s, lam);
    to_frame(m, r);
    double err = 0;
    for (int i = 0; i < m.ndof; ++i) {
        if (m.fixed[i]) r[i] = 0;
        else err = std::max(err, std::fabs(r[i]));
        if (!std::isfinite(r[i])) err = HUGE_VAL;
    }
    return err;
}

// Adds an increment given in support axes (translations, then spins for rotating nodes).
static void move(const Model& m, State& s, const std::vector<double>& du, double scale) {
    for (size_t n = 0; n < m.X0.size(); ++n) {
        Mat3 At = transpose(m.frame[n]);
        s.x[n] += At * Vec3(&du[m.base[n]]) * scale;
        if (m.rot[n]) s.R[n] = rot_exp(At * Vec3(&du[m.base[n] + 3]) * scale) * s.R[n];
    }
}

// Puts the fixed translations at lam times their imposed displacement.
static void impose(const Model& m, State& s, double lam) {
    for (size_t n = 0; n < m.X0.size(); ++n) {
        const Mat3& A = m.frame[n];
        const char* f = &m.fixed[m.base[n]];
        if (!f[0] && !f[1] && !f[2]) continue;
        Vec3 u = A * (s.x[n] - m.X0[n]);
        for (int c = 0; c < 3; ++c)
            if (f[c]) u[c] = lam * m.imposed[m.base[n] + c];
        s.x[n] = m.X0[n] + transpose(A) * u;
    }
}

class Report {
public:
    Report(const char* name, bool on) {
        if (!on) return;
        std::string nm = name && *name ? name : "model";
        f = std::fopen((nm + "_report.txt").c_str(), "w");
        if (f) std::fprintf(f, "%s\n", nm.c_str());
    }
    ~Report() { if (f) std::fclose(f); }
    void write(int it, double res, double ket, double ker, const State& s) {
        if (!f) return;
        std::fprintf(f, "Iteration\n%d\n", it);
        line({res, ket, ker});
        for (size_t n = 0; n < s.x.size(); ++n) {
            Vec3 a = rot_tan(s.R[n]);
            line({s.x[n].x, s.x[n].y, s.x[n].z, a.x, a.y, a.z});
        }
    }
private:
    FILE* f = nullptr;
    // Comma-separated numbers, '.' as decimal separator whatever the locale, always finite.
    void line(std::initializer_list<double> vals) {
        char buf[256], *p = buf;
        for (double v : vals) {
            if (!std::isfinite(v)) v = std::copysign(DBL_MAX, v);
            if (p != buf) *p++ = ',';
            p = std::to_chars(p, buf + sizeof(buf) - 2, v).ptr;
        }
        *p++ = '\n';
        std::fwrite(buf, 1, p - buf, f);
    }
};

// Fictitious masses (translation, rotation) per node: Gershgorin row sums of the tangent, times
// non_linear_factor / 2 (time step 1), so that the explicit steps stay stable; rotational masses
// also times artificial_gyration_radius^2 (stable from about 0.7 up). Cables and
// wrinkling membranes count with their taut stiffness, so that slack parts keep a mass.
static void masses(const Model& m, const State& s, double lam, const OptionsParser& o,
                   std::vector<double>& mt, std::vector<double>& mr) {
    std::vector<double> rs(m.ndof, 0.0), K(18 * 18);
    int idx[18];
    Vec3 x[3];
    Mat3 R[3];
    for (Part p : m.parts) {
        int nd = part_dofs(p);
        p.cable = p.wrinkle = false;
        gather(s, p, x, R);
        part_tangent(p, x, R, lam, K.data());
        part_map(m, p, idx);
        for (int i = 0; i < nd; ++i) {
            double sum = 0;
            for (int j = 0; j < nd; ++j) sum += std::fabs(K[i * nd + j]);
            rs[idx[i]] += sum;
        }
    }
    double nl = o.non_linear_factor > 0 ? o.non_linear_factor : 1;
    double rg2 = o.artificial_gyration_radius > 0 ? o.artificial_gyration_radius * o.artificial_gyration_radius : 1;
    size_t nn = m.X0.size();
    mt.assign(nn, 0);
    mr.assign(nn, 0);
    double maxt = 0, maxr = 0;
    for (size_t n = 0; n < nn; ++n) {
        const double* r = &rs[m.base[n]];
        mt[n] = 0.5 * nl * std::max({r[0], r[1], r[2]});
        if (m.rot[n]) mr[n] = 0.5 * nl * rg2 * std::max({r[3], r[4], r[5]});
        maxt = std::max(maxt, mt[n]);
        maxr = std::max(maxr, mr[n]);
    }
    if (maxt <= 0) maxt = 1;
    if (maxr <= 0) maxr = 1;
    for (size_t n = 0; n < nn; ++n) {  // nodes without stiffness get a share of the largest mass
        mt[n] = o.mass_tuning == 4 ? maxt : std::max(mt[n], 1e-2 * maxt);
        mr[n] = o.mass_tuning == 4 ? maxr : std::max(mr[n], 1e-2 * maxr);
    }
}

struct Progress {
    int total = 0;
    double lam = 0;     // load factor reached
    double err = HUGE_VAL;
    bool stop = false;  // singular or diverged
};

static void dynamic_relaxation(const Model& m, State& s, const OptionsParser& o, int steps, Report& rep, Progress& pr) {
    std::vector<double> mt, mr, r, v(m.ndof), vn(m.ndof);
    bool kinetic = o.damping_mode == 0;
    double keep = 1 - o.damping_factor;
    for (int k = 1; k <= steps && !pr.stop; ++k) {
        double lam = pr.lam = double(k) / steps;
        impose(m, s, lam);
        if (k == 1 || o.mass_update != 0) masses(m, s, lam, o, mt, mr);
        std::fill(v.begin(), v.end(), 0.0);
        double ke_prev = 0;
        for (int it = 0;; ++it) {
            pr.err = free_residual(m, s, lam, r);
            double ket = 0, ker = 0;
            for (size_t n = 0; n < m.X0.size(); ++n)
                for (int c = 0; c < m.dofs((int)n); ++c)
                    (c < 3 ? ket : ker) += 0.5 * (c < 3 ? mt[n] : mr[n]) * v[m.base[n] + c] * v[m.base[n] + c];
            rep.write(pr.total, pr.err, ket, ker, s);
            if (!std::isfinite(pr.err)) { pr.stop = true; break; }
            if (pr.err < o.error || it >= o.max_iterations) break;
            if (o.mass_update == 3 && it > 0) masses(m, s, lam, o, mt, mr);
            double ke = 0;
            for (size_t n = 0; n < m.X0.size(); ++n)
                for (int c = 0; c < m.dofs((int)n); ++c) {
                    int i = m.base[n] + c;
                    double mass = c < 3 ? mt[n] : mr[n];
                    vn[i] = m.fixed[i] ? 0 : (kinetic ? v[i] : keep * v[i]) + r[i] / mass;
                    ke += 0.5 * mass * vn[i] * vn[i];
                }
            ++pr.total;
            if (kinetic && ke < ke_prev) {  // kinetic energy peak passed: back half a step, restart
                move(m, s, v, -0.5);
                std::fill(v.begin(), v.end(), 0.0);
                ke_prev = 0;
                if (o.mass_update == 1) masses(m, s, lam, o, mt, mr);
                continue;
            }
            v.swap(vn);
            ke_prev = ke;
            move(m, s, v, 1);
        }
    }
}

// Equation numbers of the free DOFs with nodes in reverse Cuthill-McKee order; fills the profile.
static int number_equations(const Model& m, std::vector<int>& eq, std::vector<int>& first) {
    int nn = (int)m.X0.size();
    std::vector<std::vector<int>> adj(nn);
    for (const Part& p : m.parts)
        for (int a = 0; a < p.nn; ++a)
            for (int b = 0; b < p.nn; ++b)
                if (a != b) adj[p.n[a]].push_back(p.n[b]);
    for (auto& l : adj) { std::sort(l.begin(), l.end()); l.erase(std::unique(l.begin(), l.end()), l.end()); }
    std::vector<int> order, byDeg(nn);
    std::vector<char> seen(nn, 0);
    for (int i = 0; i < nn; ++i) byDeg[i] = i;
    std::stable_sort(byDeg.begin(), byDeg.end(), [&](int a, int b) { return adj[a].size() < adj[b].size(); });
    for (int start : byDeg) {
        if (seen[start]) continue;
        std::queue<int> q;
        q.push(start);
        seen[start] = 1;
        while (!q.empty()) {
            int n = q.front();
            q.pop();
            order.push_back(n);
            std::vector<int> nb;
            for (int j : adj[n]) if (!seen[j]) { seen[j] = 1; nb.push_back(j); }
            std::stable_sort(nb.begin(), nb.end(), [&](int a, int b) { return adj[a].size() < adj[b].size(); });
            for (int j : nb) q.push(j);
        }
    }
    eq.assign(m.ndof, -1);
    int neq = 0;
    for (auto it = order.rbegin(); it != order.rend(); ++it)
        for (int c = 0; c < m.dofs(*it); ++c)
            if (!m.fixed[m.base[*it] + c]) eq[m.base[*it] + c] = neq++;
    first.resize(neq);
    for (int i = 0; i < neq; ++i) first[i] = i;
    int idx[18];
    for (const Part& p : m.parts) {
        part_map(m, p, idx);
        int lo = neq;
        for (int i = 0; i < part_dofs(p); ++i) if (eq[idx[i]] >= 0) lo = std::min(lo, eq[idx[i]]);
        for (int i = 0; i < part_dofs(p); ++i) if (eq[idx[i]] >= 0) first[eq[idx[i]]] = std::min(first[eq[idx[i]]], lo);
    }
    return neq;
}

static void newton_raphson(const Model& m, State& s, const OptionsParser& o, int steps, bool linear, Report& rep,
                           Progress& pr) {
    std::vector<int> eq, first;
    int neq = number_equations(m, eq, first);
    Skyline K;
    K.init(first);
    std::vector<double> r, b(neq), du(m.ndof), Ke(18 * 18);
    int idx[18];
    Vec3 x[3];
    Mat3 R[3];
    for (int k = 1; k <= steps && !pr.stop; ++k) {
        double lam = pr.lam = double(k) / steps;
        impose(m, s, lam);
        for (int it = 0;; ++it) {
            pr.err = free_residual(m, s, lam, r);
            rep.write(pr.total, pr.err, 0, 0, s);
            if (!std::isfinite(pr.err)) { pr.stop = true; break; }
            if (pr.err < o.error || it >= (linear ? 1 : o.max_iterations)) break;
            K.zero();
            for (const Part& p : m.parts) {
                int nd = part_dofs(p), per = nd / p.nn;
                gather(s, p, x, R);
                part_tangent(p, x, R, lam, Ke.data());
                part_map(m, p, idx);
                for (int bi = 0; bi < nd; bi += 3)      // into support axes: A_a K_ab A_b^T
                    for (int bj = 0; bj < nd; bj += 3) {
                        const Mat3& A = m.frame[p.n[bi / per]];
                        const Mat3& B = m.frame[p.n[bj / per]];
                        Mat3 Kb;
                        for (int i = 0; i < 3; ++i)
                            for (int j = 0; j < 3; ++j) Kb.a[i][j] = Ke[(bi + i) * nd + bj + j];
                        Kb = A * Kb * transpose(B);
                        for (int i = 0; i < 3; ++i)
                            for (int j = 0; j < 3; ++j) {
                                int ei = eq[idx[bi + i]], ej = eq[idx[bj + j]];
                                if (ei >= 0 && ej >= 0) K.add(ei, ej, Kb.a[i][j]);
                            }
                    }
            }
            for (int i = 0; i < m.ndof; ++i) if (eq[i] >= 0) b[eq[i]] = r[i];
            bool ok = K.factor();
            if (ok) K.solve(b);
            for (int i = 0; i < m.ndof && ok; ++i) {
                du[i] = eq[i] >= 0 ? b[eq[i]] : 0;
                ok = std::isfinite(du[i]);
            }
            if (!ok) { pr.stop = true; break; }
            move(m, s, du, 1);
            ++pr.total;
        }
    }
}

double solve(const Model& m, State& s, OptionsParser& o, const char* name) {
    Report rep(name, o.report != 0);
    Progress pr;
    int steps = std::max(1, o.load_steps);
    if (o.solver_type == 0 || o.solver_type == 1)
        newton_raphson(m, s, o, o.solver_type == 0 ? 1 : steps, o.solver_type == 0, rep, pr);
    else
        dynamic_relaxation(m, s, o, steps, rep, pr);
    o.total_iterations = pr.total;
    o.final_error = pr.err;
    return pr.lam;
}

}  // namespace fea
