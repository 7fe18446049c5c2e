/*
 * Kinds of model node; HNAttribute reports Attribute as its NodeType.
 */
using System;

namespace HNFieldMappingAdmin.Model
{
    public enum HNNodeTypes { Element, Attribute, Comment, Text };
}
