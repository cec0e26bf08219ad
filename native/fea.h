// BATS++ - internal model of the analysis core: nodes with 3 or 6 DOF, element parts, solvers.
#pragma once
#include "common.h"
#include <cstdio>
#include <vector>

namespace fea {

// 3x3 matrix, row-major.
struct Mat3 {
    double a[3][3] = {{1, 0, 0}, {0, 1, 0}, {0, 0, 1}};
    Vec3 row(int i) const { return {a[i][0], a[i][1], a[i][2]}; }
    Vec3 col(int j) const { return {a[0][j], a[1][j], a[2][j]}; }
    static Mat3 rows(const Vec3& r0, const Vec3& r1, const Vec3& r2);
};
Mat3 operator*(const Mat3& A, const Mat3& B);
Vec3 operator*(const Mat3& A, const Vec3& v);
Mat3 transpose(const Mat3& A);
Mat3 rot_exp(const Vec3& w);    // Rodrigues: rotation of angle |w| about w
Vec3 rot_log(const Mat3& R);    // rotation vector theta * axis
Vec3 rot_tan(const Mat3& R);    // 2 tan(theta/2) * axis (MathUtils.RotationTransform form)

// One element, or a piece of one: a quad is two triangles, a 3-node beam two 2-node segments.
struct Part {
    int kind = 0;        // 0 truss/cable, 1 membrane triangle, 2 beam segment
    int owner = 0;       // index of the ElementParser it belongs to
    int n[3] = {0, 0, 0};
    int nn = 2;          // number of nodes
    double size = 1;     // characteristic length (finite-difference steps)
    // truss (L0, EA, N0 also beams)
    double L0 = 0, A = 0, EA = 0, N0 = 0;
    bool cable = false;
    // membrane: gradients of the shape functions in the reference material frame
    double g[3][2] = {}, A0 = 0, t = 0, D[3][3] = {}, S0[3] = {}, p = 0;
    bool wrinkle = false;
    // beam: initial local axes (columns x, y, z), stiffnesses, result points (relative position or -1)
    Mat3 E0;
    double GIt = 0, EIy = 0, EIz = 0, GA = 0;
    double gp[2] = {-1, -1};
};

// Stresses and strains of a part in ElementResultParser layout.
struct PartResult {
    double stress[12] = {}, strain[12] = {};
};

struct Model {
    std::vector<Vec3> X0;          // initial coordinates
    std::vector<char> rot;         // node carries three rotations
    std::vector<int> base;         // first DOF of each node
    int ndof = 0;
    std::vector<Mat3> frame;       // support axes of each node (rows); DOFs are counted in them
    std::vector<char> fixed;       // per DOF
    std::vector<double> imposed;   // per DOF: imposed displacement along the support axis
    std::vector<double> load;      // per DOF, global axes: point loads and self-weight
    std::vector<Part> parts;
    int dofs(int node) const { return rot[node] ? 6 : 3; }
};

struct State {
    std::vector<Vec3> x;  // current coordinates
    std::vector<Mat3> R;  // nodal rotations from the initial configuration
};

// Coordinates and rotations of a part's nodes.
inline void gather(const State& s, const Part& p, Vec3* x, Mat3* R) {
    for (int a = 0; a < p.nn; ++a) { x[a] = s.x[p.n[a]]; R[a] = s.R[p.n[a]]; }
}

// Elements (elements.cpp). fe: the forces the part applies to its nodes (pressure minus internal
// forces) in global axes, 3 DOF per node for trusses and membranes, 6 for beams.
int part_dofs(const Part& p);
void part_forces(const Part& p, const Vec3* x, const Mat3* R, double lam, double* fe, PartResult* out);
// K = -d fe / d(u, spin), part_dofs^2 entries row-major, by central differences.
void part_tangent(const Part& p, const Vec3* x, const Mat3* R, double lam, double* K);

// Sparse LU on a symmetric skyline profile (non-symmetric values, no pivoting).
class Skyline {
public:
    void init(const std::vector<int>& first);  // first[i] <= i: first column of row i
    void zero();
    void add(int i, int j, double v);
    bool factor();                             // false for a singular matrix
    void solve(std::vector<double>& b) const;
private:
    int n = 0;
    std::vector<int> first;
    std::vector<size_t> off;
    std::vector<double> lo, up, d;
};

// Solvers (solver.cpp).
std::vector<double> residual(const Model& m, const State& s, double lam);  // per DOF, global axes
// Runs options.solver_type; writes total_iterations and final_error; returns the load factor reached.
double solve(const Model& m, State& s, OptionsParser& o, const char* name);

}  // namespace fea
