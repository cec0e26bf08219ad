// BATS++ - entry points Analize, AnalizeWithRef and Flattening: model from the parser records,
// solve, results back into the result records.
#include "fea.h"
#include <algorithm>

namespace fea {
namespace {

struct Input {
    const ElementParser* el; int nel;
    const NodeParser* ref; int nref;  // reference nodes of the membranes (nullptr: initial nodes)
    const NodeParser* nodes; int nn;
    const SupportParser* sup; int ns;
    const LoadParser* loads; int nload;
    const double* gravity;
};

bool valid(int id, int n) { return id >= 0 && id < n; }

// Node ids of an element (2 truss, 3-4 membrane, 3 or 2 beam), empty when an id is out of range.
std::vector<int> element_nodes(const ElementParser& e, int nn) {
    int k = e.type == 0 || e.type == 3 ? 2 : (e.type == 2 ? 3 : (e.node_ids[3] >= 0 ? 4 : 3));
    std::vector<int> ids(e.node_ids, e.node_ids + k);
    for (int id : ids) if (!valid(id, nn)) return {};
    return ids;
}

void add_membrane(Model& m, const ElementParser& e, int owner, const std::vector<int>& ids, const Vec3* X) {
    const double* mat = e.material;
    double D[3][3] = {};
    if ((int)e.element_data[2] == 1) {  // orthotropic E1, E2, G
        D[0][0] = mat[0]; D[1][1] = mat[2]; D[2][2] = mat[4];
    } else {
        double E = mat[0], nu = mat[1], c = E / (1 - nu * nu);
        D[0][0] = D[1][1] = c; D[0][1] = D[1][0] = c * nu; D[2][2] = 0.5 * c * (1 - nu);
    }
    Vec3 e1, e2, nrm;
    membrane_frame(X[0], X[1], X[2], e.element_data[0], e1, e2, nrm);
    for (int t = 0; t + 2 < (int)ids.size(); ++t) {  // triangles 0-1-2 and 0-2-3
        int c[3] = {0, t + 1, t + 2};
        Part p;
        p.kind = 1; p.owner = owner; p.nn = 3; p.size = 0;
        Vec3 n = unit(cross(X[c[1]] - X[0], X[c[2]] - X[0]));
        Vec3 a1 = unit(e1 - n * dot(e1, n)), a2 = cross(n, a1);
        double xy[3][2];
        for (int i = 0; i < 3; ++i) {
            p.n[i] = ids[c[i]];
            xy[i][0] = dot(X[c[i]] - X[0], a1);
            xy[i][1] = dot(X[c[i]] - X[0], a2);
            p.size = std::max(p.size, norm(X[c[i]] - X[c[(i + 1) % 3]]));
        }
        double det = (xy[1][0] - xy[0][0]) * (xy[2][1] - xy[0][1]) - (xy[2][0] - xy[0][0]) * (xy[1][1] - xy[0][1]);
        if (std::fabs(det) <= 1e-14 * p.size * p.size) continue;  // degenerate triangle
        for (int i = 0; i < 3; ++i) {
            int j = (i + 1) % 3, k = (i + 2) % 3;
            p.g[i][0] = (xy[j][1] - xy[k][1]) / det;
            p.g[i][1] = (xy[k][0] - xy[j][0]) / det;
        }
        p.A0 = 0.5 * std::fabs(det);
        p.t = e.cross_section[0];
        std::copy(&D[0][0], &D[0][0] + 9, &p.D[0][0]);
        std::copy(e.initial_stress, e.initial_stress + 3, p.S0);
        p.p = e.element_data[1];
        p.wrinkle = e.element_options[0] == 1;
        m.parts.push_back(p);
    }
}

void add_beam(Model& m, const ElementParser& e, int owner, const std::vector<int>& ids) {
    const double *mat = e.material, *cs = e.cross_section;
    std::vector<double> len;
    double total = 0;
    for (size_t s = 0; s + 1 < ids.size(); ++s) total += len.emplace_back(norm(m.X0[ids[s + 1]] - m.X0[ids[s]]));
    // results at the two Gauss points of the beam; a 2-node beam gives its mid-length value twice
    double g = ids.size() == 2 ? 0 : 0.5 / std::sqrt(3.0), gauss[2] = {0.5 - g, 0.5 + g}, start = 0;
    for (size_t s = 0; s < len.size(); ++s) {
        Part p;
        p.kind = 2; p.owner = owner; p.nn = 2;
        p.n[0] = ids[s]; p.n[1] = ids[s + 1];
        p.L0 = p.size = len[s];
        if (p.L0 <= 0) continue;
        Vec3 x = (m.X0[p.n[1]] - m.X0[p.n[0]]) / p.L0, z;
        for (Vec3 c : {Vec3(e.element_data), Vec3(0, 0, 1), Vec3(0, 1, 0)}) {  // z-orientation, else a fallback
            z = c - x * dot(c, x);
            if (norm(z) > 1e-6 * norm(c)) break;
        }
        z = unit(z);
        p.E0 = transpose(Mat3::rows(x, cross(z, x), z));
        p.EA = mat[0] * cs[0]; p.GA = mat[1] * cs[0];
        p.EIy = mat[0] * cs[1]; p.EIz = mat[0] * cs[2]; p.GIt = mat[1] * cs[3];
        p.N0 = e.initial_stress[0] * cs[0];
        for (int k = 0; k < 2; ++k) {
            double at = gauss[k] * total - start;
            if (at >= 0 && (at < len[s] || s + 1 == len.size())) p.gp[k] = at / len[s];
        }
        start += len[s];
        m.parts.push_back(p);
    }
}

Model build(const Input& in, std::vector<int>& support_node) {
    Model m;
    int nn = in.nn;
    for (int i = 0; i < nn; ++i) m.X0.emplace_back(in.nodes[i].coord);
    m.rot.assign(nn, 0);  // rotations where beams are
    for (int e = 0; e < in.nel; ++e)
        if (in.el[e].type == 2 || in.el[e].type == 3)
            for (int id : element_nodes(in.el[e], nn)) m.rot[id] = 1;
    for (int i = 0; i < nn; ++i) { m.base.push_back(m.ndof); m.ndof += m.dofs(i); }
    m.frame.assign(nn, Mat3());
    m.fixed.assign(m.ndof, 0);
    m.imposed.assign(m.ndof, 0);
    m.load.assign(m.ndof, 0);

    std::vector<char> supported(nn, 0);
    support_node.assign(in.ns, -1);
    for (int k = 0; k < in.ns; ++k) {
        const SupportParser& s = in.sup[k];
        int n = s.node_id;
        if (!valid(n, nn)) continue;
        if (!supported[n]) {  // the first support of a node sets its axes and takes the reaction
            Vec3 ax[3];
            support_axes(s, ax);
            m.frame[n] = Mat3::rows(ax[0], ax[1], ax[2]);
            support_node[k] = n;
            supported[n] = 1;
        }
        for (int c = 0; c < m.dofs(n); ++c)
            if (s.conditions[c]) {
                m.fixed[m.base[n] + c] = 1;
                if (c < 3) m.imposed[m.base[n] + c] = dot(m.frame[n].row(c), Vec3(s.pre_displacement));
            }
    }
    for (int k = 0; k < in.nload; ++k) {
        const LoadParser& l = in.loads[k];
        if (!valid(l.node_id, nn)) continue;
        for (int c = 0; c < m.dofs(l.node_id); ++c)
            m.load[m.base[l.node_id] + c] += c < 3 ? l.force_load[c] : l.moment_load[c - 3];
    }

    Vec3 grav = in.gravity ? Vec3(in.gravity) : Vec3();
    for (int e = 0; e < in.nel; ++e) {
        const ElementParser& el = in.el[e];
        std::vector<int> ids = element_nodes(el, nn);
        if (ids.empty() || el.type < 0 || el.type > 3) continue;
        double weight = 0;
        if (el.type == 0) {
            Part p;
            p.owner = e; p.n[0] = ids[0]; p.n[1] = ids[1];
            p.L0 = p.size = norm(m.X0[ids[1]] - m.X0[ids[0]]);
            if (p.L0 <= 0) continue;
            p.A = el.cross_section[0];
            p.EA = el.material[0] * p.A;
            p.N0 = el.initial_stress[0] * p.A;
            p.cable = el.element_options[0] == 1;
            m.parts.push_back(p);
            weight = el.material[1] * p.A * p.L0;
        } else if (el.type == 1) {
            Vec3 X[4];
            bool ref = in.ref && ids.size() == 3;  // the reference pattern has three ids per element
            for (int i = 0; i < 3; ++i) ref = ref && valid(el.refnode_ids[i], in.nref);
            for (size_t i = 0; i < ids.size(); ++i) X[i] = ref ? Vec3(in.ref[el.refnode_ids[i]].coord) : m.X0[ids[i]];
            size_t first = m.parts.size();
            add_membrane(m, el, e, ids, X);
            for (size_t i = first; i < m.parts.size(); ++i) weight += el.material[5] * m.parts[i].t * m.parts[i].A0;
        } else {
            add_beam(m, el, e, ids);
        }
        for (int id : ids)  // self-weight lumped equally on the nodes
            for (int c = 0; c < 3; ++c) m.load[m.base[id] + c] += weight * grav[c] / ids.size();
    }
    return m;
}

// Runs the analysis and writes the results; reactions and max_displacement are optional.
void run(const char* name, const Input& in, OptionsParser* o, bool flat, ElementResultParser* er,
         ReactionParser* reac, NodeResultParser* nr, double* max_disp) {
    std::vector<int> support_node;
    Model m = build(in, support_node);
    if (flat)  // the strip stays in its plane
        for (int n = 0; n < in.nn; ++n) m.fixed[m.base[n] + 2] = 1;
    State s{m.X0, std::vector<Mat3>(m.X0.size())};
    double lam = solve(m, s, *o, name);

    double dmax = 0;
    for (int n = 0; n < in.nn; ++n) {
        NodeResultParser& r = nr[n];
        r.node_id = in.nodes[n].node_id;
        Vec3 u = s.x[n] - m.X0[n];
        s.x[n].store(r.current_coord);
        u.store(r.displacement);
        (m.rot[n] ? rot_tan(s.R[n]) : Vec3()).store(r.rotation);
        dmax = std::max(dmax, norm(u));
    }
    if (max_disp) *max_disp = dmax;

    std::vector<double> area(in.nel, 0.0);
    for (int e = 0; e < in.nel; ++e) {
        er[e] = ElementResultParser{};
        er[e].element_id = in.el[e].element_id;
    }
    double fe[18];
    Vec3 x[3];
    Mat3 R[3];
    for (const Part& p : m.parts) {
        PartResult out;
        gather(s, p, x, R);
        part_forces(p, x, R, lam, fe, &out);
        ElementResultParser& r = er[p.owner];
        if (p.kind == 1) {  // a quad averages its triangles by area
            double w0 = area[p.owner], w = p.A0;
            for (int k = 0; k < 3; ++k) {
                r.stresses[k] = (r.stresses[k] * w0 + out.stress[k] * w) / (w0 + w);
                r.strains[k] = (r.strains[k] * w0 + out.strain[k] * w) / (w0 + w);
            }
            area[p.owner] += w;
        } else {
            for (int k = 0; k < 12; ++k)
                if (p.kind == 0 || p.gp[k / 6] >= 0) { r.stresses[k] = out.stress[k]; r.strains[k] = out.strain[k]; }
        }
    }

    if (reac) {
        std::vector<double> res = residual(m, s, lam);
        for (int k = 0; k < in.ns; ++k) {
            ReactionParser& r = reac[k];
            r = ReactionParser{};
            r.node_id = in.sup[k].node_id;
            int n = support_node[k];
            if (n < 0) continue;
            for (int b = 0; b < m.dofs(n); b += 3) {  // the support's force balances the residual
                Vec3 f = m.frame[n] * Vec3(&res[m.base[n] + b]) * -1.0;
                for (int c = 0; c < 3; ++c) if (!m.fixed[m.base[n] + b + c]) f[c] = 0;
                (transpose(m.frame[n]) * f).store(r.reactions + b);
            }
        }
    }
}

int count(const int* Nelements) { return Nelements ? Nelements[0] + Nelements[1] + Nelements[2] : 0; }

}  // namespace
}  // namespace fea

extern "C" {

void Analize(const char* name, ElementParser* elements, NodeParser* nodes, SupportParser* supports,
             LoadParser* loads, double* gravity, OptionsParser* options, int* Nelements, int Nsupports, int Nnodes,
             int Nload, ElementResultParser* element_results, ReactionParser* reactions,
             NodeResultParser* node_results, double* max_displacement) {
    fea::Input in{elements, fea::count(Nelements), nullptr, 0, nodes, Nnodes, supports, Nsupports, loads, Nload, gravity};
    fea::run(name, in, options, false, element_results, reactions, node_results, max_displacement);
}

void AnalizeWithRef(const char* name, ElementParser* elements, NodeParser* refNodes, NodeParser* nodes,
                    SupportParser* supports, LoadParser* loads, double* gravity, OptionsParser* options,
                    int* Nelements, int Nsupports, int Nrefnodes, int Nnodes, int Nload,
                    ElementResultParser* element_results, ReactionParser* reactions,
                    NodeResultParser* node_results, double* max_displacement) {
    fea::Input in{elements, fea::count(Nelements), refNodes, Nrefnodes, nodes, Nnodes, supports, Nsupports, loads,
                  Nload, gravity};
    fea::run(name, in, options, false, element_results, reactions, node_results, max_displacement);
}

void Flattening(const char* name, ElementParser* elements, NodeParser* refNodes, NodeParser* nodes,
                SupportParser* supports, OptionsParser* options, int* Nelements, int Nsupports, int Nnodes,
                int NrefNodes, ElementResultParser* element_results, NodeResultParser* node_results) {
    fea::Input in{elements, fea::count(Nelements), refNodes, NrefNodes, nodes, Nnodes, supports, Nsupports, nullptr,
                  0, nullptr};
    fea::run(name, in, options, true, element_results, nullptr, node_results, nullptr);
}

}  // extern "C"
