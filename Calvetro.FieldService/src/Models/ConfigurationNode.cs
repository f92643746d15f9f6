/*
 * Holds one node of a configuration tree. Each node links to its parent both by ParentID and by
 * the ParentNode object, and keeps its Children list and its depth in Level. IsOpen and IsLoading
 * hold the node's display state. A node can be created empty or filled from a service node with
 * CopyFrom.
 */
using System;
using System.Collections.Generic;
using CyveTix.App.Helpers;
using Calvetro.FieldService.DataModels.Services;

namespace Calvetro.FieldService.Models
{
    public class ConfigurationNode
    {
        public ConfigurationNode()
        {
        }

        public Guid ID { get; set; }

        public Guid? ParentID { get; set; }

        public string Description { get; set; }

        public string SerialNumber { get; set; }

        public Guid? JobHeaderID { get; set; }

        public Guid? SerialNumberID { get; set; }

        public Guid? ServiceActivityID { get; set; }

        public string Parent { get; set; }

        public string ConfigurationCode { get; set; }

        public int NumberChildren { get; set; }

        public bool HasConfiguration { get; set; }

        public int Level { get; set; }

        public string ConfigurationHeader { get; set; }

        public bool IsMain { get; set; }

        public bool IsOpen { get; set; }

        public bool IsLoading { get; set; }

        /// <summary>
        /// The parameterless constructor leaves this null, so check it before walking the children
        /// of a node created that way.
        /// </summary>
        public List<ConfigurationNode> Children { get; set; }

        public ConfigurationNode ParentNode { get; set; }

        public ConfigurationNode(SVConfigurationNode node)
        {
            this.CopyFrom(node);
        }

    }
}
