// BATS++ - native solver of BATS. The records below mirror the C# structs of src/FEAModel.cs and
// src/NodeParser.cs field for field (sequential layout, natural alignment).
#pragma once
#include <cmath>

extern "C" {

struct ElementParser {
    int refnode_ids[3];
    int node_ids[4];
    int element_id;
    double initial_stress[3];
    double material[6];
    double cross_section[4];
    double element_data[3];
    int element_options[3];
    int type;  // 0 truss, 1 membrane, 2 beam (3 nodes), 3 beam (2 nodes)
};

struct NodeParser {
    int node_id;
    double coord[3];
    int have_rotation;
};

struct SupportParser {
    int node_id;
    unsigned char conditions[6];
    double pre_displacement[3];
    double support_plane[9];
    int activate_plane;  // C# bool, marshalled as a 4-byte BOOL
};

struct ReactionParser {
    int node_id;
    double reactions[6];
};

struct ElementResultParser {
    int element_id;
    double stresses[12];
    double strains[12];
};

struct NodeResultParser {
    int node_id;
    double current_coord[3];
    double displacement[3];
    double rotation[3];
};

struct LoadParser {
    int node_id;
    double force_load[3];
    double moment_load[3];
};

struct OptionsParser {
    int solver_type;  // 0 linear, 1 Newton-Raphson, 2 dynamic relaxation, 3 implicit DR
    int max_iterations;
    int total_iterations;
    double error;
    double final_error;
    int load_steps;
    double non_linear_factor;
    int damping_mode;  // 0 kinetic, 1 viscous
    int mass_tuning;   // 3 stiffness-based, 4 uniform
    int mass_update;   // 0 never, 1 at kinetic-energy resets, 3 every step
    double artificial_gyration_radius;
    double beta;
    double gamma;
    double damping_factor;
    unsigned char report;
    int implicit_iterations;
};

void FormFinding(ElementParser* elements, NodeParser* nodes, SupportParser* supports, LoadParser* loads,
                 double* gravity, OptionsParser* options, int* Nelements, int Nsupports, int Nnodes, int Nload,
                 ElementResultParser* element_results, ReactionParser* reactions, NodeResultParser* node_results,
                 double* maxDisp);

void Analize(const char* name, ElementParser* elements, NodeParser* nodes, SupportParser* supports,
             LoadParser* loads, double* gravity, OptionsParser* options, int* Nelements, int Nsupports, int Nnodes,
             int Nload, ElementResultParser* element_results, ReactionParser* reactions,
             NodeResultParser* node_results, double* max_displacement);

void AnalizeWithRef(const char* name, ElementParser* elements, NodeParser* refNodes, NodeParser* nodes,
                    SupportParser* supports, LoadParser* loads, double* gravity, OptionsParser* options,
                    int* Nelements, int Nsupports, int Nrefnodes, int Nnodes, int Nload,
                    ElementResultParser* element_results, ReactionParser* reactions,
                    NodeResultParser* node_results, double* max_displacement);

void Flattening(const char* name, ElementParser* elements, NodeParser* refNodes, NodeParser* nodes,
                SupportParser* supports, OptionsParser* options, int* Nelements, int Nsupports, int Nnodes,
                int NrefNodes, ElementResultParser* element_results, NodeResultParser* node_results);
}

// Layout checks against the C# side.
static_assert(sizeof(ElementParser) == 176, "ElementParser layout");
static_assert(sizeof(NodeParser) == 40, "NodeParser layout");
static_assert(sizeof(SupportParser) == 120, "SupportParser layout");
static_assert(sizeof(OptionsParser) == 104, "OptionsParser layout");
