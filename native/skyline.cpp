// BATS++ - LU factorisation of a sparse matrix stored on a symmetric skyline (profile): row i of L
// and column i of U hold the entries from column/row first[i] to i-1. Values need not be symmetric.
#include "fea.h"
#include <algorithm>

namespace fea {

static double dotn(const double* a, const double* b, int n) {
    double s = 0;
    for (int k = 0; k < n; ++k) s += a[k] * b[k];
    return s;
}

void Skyline::init(const std::vector<int>& f) {
    first = f;
    n = (int)f.size();
    off.assign(n + 1, 0);
    for (int i = 0; i < n; ++i) off[i + 1] = off[i] + (i - first[i]);
    lo.assign(off[n], 0);
    up.assign(off[n], 0);
    d.assign(n, 0);
}

void Skyline::zero() {
    std::fill(lo.begin(), lo.end(), 0);
    std::fill(up.begin(), up.end(), 0);
    std::fill(d.begin(), d.end(), 0);
}

void Skyline::add(int i, int j, double v) {
    if (i == j) d[i] += v;
    else if (j < i) lo[off[i] + (j - first[i])] += v;
    else up[off[j] + (i - first[j])] += v;
}

bool Skyline::factor() {
    double scale = 0;
    for (double v : d) scale = std::max(scale, std::fabs(v));
    for (int i = 0; i < n; ++i) {
        int fi = first[i];
        double* li = &lo[off[i]];
        double* ui = &up[off[i]];
        for (int j = fi; j < i; ++j) {
            int fj = first[j], m = std::max(fi, fj);
            const double* lj = &lo[off[j]];
            const double* uj = &up[off[j]];
            li[j - fi] = (li[j - fi] - dotn(li + (m - fi), uj + (m - fj), j - m)) / d[j];
            ui[j - fi] -= dotn(lj + (m - fj), ui + (m - fi), j - m);
        }
        d[i] -= dotn(li, ui, i - fi);
        if (!std::isfinite(d[i]) || std::fabs(d[i]) <= 1e-9 * scale) return false;  // singular
    }
    return true;
}

void Skyline::solve(std::vector<double>& b) const {
    for (int i = 0; i < n; ++i) b[i] -= dotn(&lo[off[i]], &b[first[i]], i - first[i]);
    for (int i = n - 1; i >= 0; --i) {
        b[i] /= d[i];
        const double* ui = &up[off[i]];
        for (int k = first[i]; k < i; ++k) b[k] -= ui[k - first[i]] * b[i];
    }
}

}  // namespace fea
