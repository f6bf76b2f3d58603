/*
 * Indexes formulas by Id and links them into a dependency graph under a synthetic "$root" entry.
 * Dependencies are resolved first, then the reverse IsDependedOnBy edges and the root are added,
 * then the formula lists are generated. AddRootToFormulaMap reads the DependsOn lists filled by
 * the first step, so it must run after that step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace DrabeRia.Calculator
{
    public class FormulaMapBuilder
    {
        public static Dictionary<string, FormulaData> Build(List<FormulaData> data, CalculatorContext context)
        {
            var formulaMap = new Dictionary<string, FormulaData>();
            foreach (var formulaData in data)
            {
                // A duplicate Id overwrites the earlier entry.
                formulaMap[formulaData.Id] = formulaData;
            }

            DependencyGraphGenerator.SetFormulaDataDependsOn(formulaMap, context);
            AddRootToFormulaMap(data, formulaMap);
            DependencyGraphGenerator.GenerateFormulaLists(formulaMap);

            return formulaMap;
        }

        private static void AddRootToFormulaMap(List<FormulaData> data, Dictionary<string, FormulaData> formulaMap)
        {
            FormulaData root;
            if (!formulaMap.ContainsKey("$root"))
            {
                root = new FormulaData
                {
                    DependsOn = new List<Dependency>(),
                    IsDependedOnBy = new List<FormulaData>(),
                    Id = "$root",
                    PropertyName = "",
                    Formula = null
                };
            }
            else
            {
                root = formulaMap["$root"];
            }
            // Every supplied formula is listed under the root, so the root reaches all of them.
            root.IsDependedOnBy.AddRange(data);

            // Adds reverse edges. An entry whose Id equals a dependency name lists the dependent
            // formula once. Dependency names with no matching entry are skipped.
            foreach (var tuple in formulaMap)
            {
                foreach (var dependency in tuple.Value.DependsOn)
                {
                    if (formulaMap.ContainsKey(dependency.Name))
                    {
                        var result = formulaMap[dependency.Name];
                        if (!result.IsDependedOnBy.Contains(tuple.Value))
                        {
                            result.IsDependedOnBy.Add(tuple.Value);
                        }
                    }
                }
            }
            // The root is stored only after the loop, so the loop does not scan a newly created
            // root.
            formulaMap["$root"] = root;
        }
    }
}
