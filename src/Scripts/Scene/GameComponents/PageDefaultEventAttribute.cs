/*
 * An attribute, repeatable on classes and methods, that builds a Page.PageEvent from a name and a
 * uid when it is constructed.
 */
using System;

[AttributeUsage( AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = true )]
public class PageDefaultEventAttribute : Attribute
{
    public PageDefaultEventAttribute( string name, string uid )
    {
        Event = new Page.PageEvent(){ Name = name, Uid = uid };
    }

    public Page.PageEvent Event { get; private set; }
}
