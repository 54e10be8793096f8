/*
 * Models modifier groups as a tree: a ModifierGroup holds ModifierNode leaves and nested groups
 * alongside the parse Tree it came from. GenerateModifiers flattens that tree into a list of
 * leaves and marks which of them are optional.
 */
using System;
using System.Collections.Generic;

namespace Paprika.Shared.Ingredients
{
    public class ModifierNode : Node
    {
        public string Name { get; set; }
        public Boolean Optional { get; set; }
    }

    public class ModifierGroup : Node
    {
        public Tree Node { get; set; }
        public List<Node> Modifiers { get; set; } = new List<Node>();
        public ModifierGroupType Type { get; set; }

        public ModifierGroup(Tree node)
        {
            Node = node;
        }

        public List<Element> Elements
        {
            get
            {
                return Node.Elements;
            }
        }

        public List<ModifierNode> GenerateModifiers(Boolean optional = false)
        {
            // Optional is inherited downward: below an Or group every leaf is optional, even
            // inside nested groups of another type.
            if (!optional)
            {
                optional = (Type == ModifierGroupType.Or);
            }

            List<ModifierNode> modifiers = new List<ModifierNode>();
            foreach(Node node in Modifiers)
            {
                if (node is ModifierGroup modifierGroup)
                {
                    modifiers.AddRange(modifierGroup.GenerateModifiers(optional));
                }
                else if (node is ModifierNode modifierNode)
                {
                    // The flag is written onto the leaf instance itself and that same instance is
                    // returned, so a later call overwrites it.
                    modifierNode.Optional = optional;
                    modifiers.Add(modifierNode);
                }
                
            }
            return modifiers;
        }
    }
}
