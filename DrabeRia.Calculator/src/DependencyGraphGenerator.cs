/*
 * Works out recalculation order for a set of formulas. SetFormulaDataDependsOn fills each
 * formula's DependsOn from its text and drops formulas that fail analysis. GenerateFormulaLists
 * topologically sorts every name with TopoSortFormulas. It then gives each formula a FormulaList:
 * the formula itself plus every formula reachable through IsDependedOnBy, ordered so that inputs
 * come before the formulas that read them. The sort is a depth-first walk over one shared state
 * dictionary, and a finished node is walked again when it is reached with a greater priority.
 */
using System.Collections.Generic;
using System.Linq;

namespace DrabeRia.Calculator
{
    public class DependencyGraphGenerator
    {
        // These are not instance members
        public static void SetFormulaDataDependsOn(Dictionary<string, FormulaData> formulaMap, CalculatorContext context)
        {
            var invalidFormulaIds = new List<string>();
            foreach (var keyValue in formulaMap)
            {
                try
                {
                    // The context is shared across the loop. When a target has no parent table
                    // name, this call is skipped, so the loop doesn't change the name set for an
                    // earlier formula.
                    if (!string.IsNullOrWhiteSpace(keyValue.Value.Target?.ParentTableName))
                    {
                        context.AddEnvironmentVariable("CURRENT_TABLE_NAME", keyValue.Value.Target.ParentTableName);
                    }
                    
                    keyValue.Value.DependsOn = Executor.GetFormulaRanges(keyValue.Value.Formula, context);
                }
                catch
                {
                    invalidFormulaIds.Add(keyValue.Key);
                }
            }

            // Removal waits until enumeration ends, because changing a Dictionary while iterating
            // over it throws.
            foreach (var id in invalidFormulaIds)
            {
                formulaMap.Remove(id);
            }
        }

        public static void GenerateFormulaLists(Dictionary<string, FormulaData> formulas)
        {
            // The sorted ids include names that aren't formulas, such as fields, because the
            // visitor records every name it reaches.
            var topoSortedIds = TopoSortFormulas(formulas);

            var topo = new Dictionary<string, int>(topoSortedIds.Count);

            for (var i = 0; i < topoSortedIds.Count; ++i)
            {
                topo[topoSortedIds[i]] = i;
            }

            foreach (var keyValue in formulas)
            {
                // Get our full dependency dive, don't forget to add yourself!
                var allDependencies = GetAllDependencies(keyValue.Value, null);
                var formulaDependencySet = new HashSet<FormulaData>();

                // Validation of null and in token list happens here
                foreach (var dependency in allDependencies)
                {
                    // Keeps only names that are formulas, so fields and other inputs from the sort
                    // are skipped.
                    if (formulas.ContainsKey(dependency) && topo.ContainsKey(dependency))
                    {
                        formulaDependencySet.Add(formulas[dependency]);
                    }
                }
                keyValue.Value.FormulaList = formulaDependencySet.ToList();

                keyValue.Value.FormulaList.Sort((a, b) => topo[a.Id].CompareTo(topo[b.Id]));
            }
        }

        /// <summary>
        /// Follows IsDependedOnBy, collecting this formula's id and the ids of every formula that
        /// reads it directly or indirectly. The shared hasRun set holds the result and stops
        /// cycles; pass null to start a new walk.
        /// </summary>
        public static HashSet<string> GetAllDependencies(FormulaData formula, HashSet<string> hasRun)
        {
            if (hasRun == null)
            {
                hasRun = new HashSet<string>();
            }
            hasRun.Add(formula.Id);

            var dependents = formula.IsDependedOnBy;

            if (dependents != null)
            {
                foreach (var i in dependents)
                {
                    if (!hasRun.Contains(i.Id))
                    {
                        GetAllDependencies(i, hasRun);
                    }
                }
            }

            return hasRun;
        }

        /// <summary>
        /// Every formula key is used as a start, so unconnected formulas appear too. Each name is
        /// placed after the names it depends on.
        /// </summary>
        public static List<string> TopoSortFormulas(Dictionary<string, FormulaData> formulas)
        {
            var sortedFormulaIds = new List<string>();

            var allDependencies = new Dictionary<string, List<Dependency>>();
            var state = new Dictionary<string, TopoSortState>();

            // Initialize dictionaries
            foreach (var keyValue in formulas)
            {
                allDependencies[keyValue.Key] = keyValue.Value.DependsOn ?? new List<Dependency>();
                state[keyValue.Key] = new TopoSortState
                                          {
                                              VisitedState = VisitedState.Alive,
                                              Priority = DependencyPriority.High
                                          };
            }

            // Do the sorting, DependencyPriority.High is meaningless starting out (or should be?)
            foreach (var keyValue in allDependencies)
            {
                TopoSortVisitor(allDependencies, keyValue.Key, DependencyPriority.High, sortedFormulaIds, state);
            }

            return sortedFormulaIds;
        }

        public static void TopoSortVisitor(Dictionary<string, List<Dependency>> allDependencies, string dependency,
            DependencyPriority priority, List<string> list, Dictionary<string, TopoSortState> state)
        {
            // A node is marked Dead before its dependencies are visited. A cycle therefore stops
            // when it comes back round, unless the priority has risen.
            if (state.TryGetValue(dependency, out var visitedState))
            {
                // Dead means it has been fully evaluated -- we need to revisit dead nodes if
                // their priority is raised since that could mean the whole list needs to be
                // rearranged
                if (visitedState.VisitedState == VisitedState.Dead &&
                    (visitedState.Priority >= priority))
                {
                    return;
                }
                visitedState.VisitedState = VisitedState.Dead;
                // Revisiting at a greater priority walks the node's dependencies again and moves
                // the whole subtree toward the end of the list.
                visitedState.Priority = priority;
            }
            else
            {
                state.Add(dependency, new TopoSortState
                {
                    VisitedState = VisitedState.Dead,
                    Priority = priority
                });
            }

            // Names that aren't keys, such as fields, have no entry here and are simply appended.
            if (allDependencies.TryGetValue(dependency, out var dependsOn))
            {
                foreach (var current in dependsOn)
                {
                    TopoSortVisitor(allDependencies, current.Name, current.Priority, list, state);
                }
            }
            // Remove then Add moves the id to the end, after the dependencies just appended by the
            // recursion, so its latest visit decides its place.
            list.Remove(dependency);
            list.Add(dependency);
        }
    }

    /// <summary>
    /// Per-name bookkeeping for TopoSortVisitor: whether the node has been walked, and the priority
    /// it was last walked at.
    /// </summary>
    public class TopoSortState
    {
        public VisitedState VisitedState { get; set; }
        public DependencyPriority Priority { get; set; }
    }
}
