// Stands in for Unity's XML configuration (Microsoft.Practices.Unity.Configuration, package
// Unity.Configuration), which is not served. It reads the <unity> section of the program's .config
// in the schema of Unity's own, the part of it a container here needs:
//
//   <section name="unity" type="Microsoft.Practices.Unity.Configuration.UnityConfigurationSection, Unity.Configuration" />
//   <unity xmlns="http://schemas.microsoft.com/practices/2010/unity">
//     <alias alias="IFoo" type="Some.Namespace.IFoo, Some.Assembly" />
//     <assembly name="Some.Assembly" />  <namespace name="Some.Namespace" />
//     <container>
//       <extension type="SomeUnityContainerExtension" />
//       <register type="IFoo" mapTo="Foo" name="optional">
//         <lifetime type="singleton" />          (singleton, transient, hierarchical, perresolve, external)
//         <constructor>                          (picks the constructor with these parameter names)
//           <param name="count" value="3" />     (a value converted to the parameter's type)
//           <param name="bar"><dependency name="optional" type="optional" /></param>
//         </constructor>
//         <property name="Name" value="text" />
//       </register>
//     </container>
//   </unity>
//
// A type is an alias, an assembly-qualified name, or a name found in the listed namespaces of the
// listed assemblies; int, long, bool and string are known by those names.
using System;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Xml;
using Unity;
using Unity.Extension;
using Unity.Injection;
using Unity.Lifetime;

namespace Microsoft.Practices.Unity.Configuration
{
    /// <summary>
    /// The &lt;unity&gt; section, kept as its XML.
    /// </summary>
    public class UnityConfigurationSection : IConfigurationSectionHandler
    {
        public const string SectionName = "unity";

        private XmlElement _section;

        public object Create(object parent, object configContext, XmlNode section)
        {
            return new UnityConfigurationSection { _section = (XmlElement)section };
        }

        /// <summary>
        /// Registers in the container what the named &lt;container&gt; element (the one without a
        /// name when none is given) says.
        /// </summary>
        public void Configure(IUnityContainer container, string containerName = null)
        {
            XmlElement element = Children(_section, "container").FirstOrDefault(c => c.GetAttribute("name") == (containerName ?? string.Empty));
            if (element == null)
            {
                throw new ConfigurationErrorsException(string.Format("The unity section has no container named '{0}'", containerName));
            }
            foreach (XmlElement child in Children(element, null))
            {
                if (child.LocalName == "extension")
                {
                    ((UnityContainer)container).AddExtension((UnityContainerExtension)Activator.CreateInstance(ResolveType(child.GetAttribute("type"))));
                }
                else if (child.LocalName == "register")
                {
                    Register(container, child);
                }
            }
        }

        private void Register(IUnityContainer container, XmlElement register)
        {
            Type from = ResolveType(register.GetAttribute("type"));
            Type to = register.HasAttribute("mapTo") ? ResolveType(register.GetAttribute("mapTo")) : from;
            string name = register.HasAttribute("name") ? register.GetAttribute("name") : null;
            var members = Children(register, "constructor").Select(c => Constructor(to, c))
                .Concat(Children(register, "property").Select(p => Property(to, p))).ToArray();
            ITypeLifetimeManager lifetime = Children(register, "lifetime").Select(l => Lifetime(l.GetAttribute("type"))).FirstOrDefault();
            container.RegisterType(from, to, name, lifetime, members);
        }

        private InjectionMember Constructor(Type type, XmlElement constructor)
        {
            var parameters = Children(constructor, "param").ToList();
            ConstructorInfo match = type.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == parameters.Count
                && c.GetParameters().All(p => parameters.Any(e => e.GetAttribute("name") == p.Name)));
            if (match == null)
            {
                throw new ConfigurationErrorsException(string.Format("{0} has no constructor with the parameters {1}", type, string.Join(", ", parameters.Select(p => p.GetAttribute("name")))));
            }
            return new InjectionConstructor(match.GetParameters().Select(p => Value(p.ParameterType, parameters.First(e => e.GetAttribute("name") == p.Name))).ToArray());
        }

        private InjectionMember Property(Type type, XmlElement property)
        {
            string name = property.GetAttribute("name");
            return new InjectionProperty(name, Value(type.GetProperty(name).PropertyType, property));
        }

        /// <summary>A value attribute converted to the type, else the dependency resolved.</summary>
        private object Value(Type type, XmlElement element)
        {
            if (element.HasAttribute("value"))
            {
                return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(element.GetAttribute("value"));
            }
            XmlElement dependency = Children(element, "dependency").FirstOrDefault();
            Type resolved = dependency != null && dependency.HasAttribute("type") ? ResolveType(dependency.GetAttribute("type")) : type;
            return new ResolvedParameter(resolved, dependency != null && dependency.HasAttribute("name") ? dependency.GetAttribute("name") : null);
        }

        private static ITypeLifetimeManager Lifetime(string type)
        {
            switch (type.ToLowerInvariant())
            {
                case "singleton":
                case "containercontrolledlifetimemanager":
                    return new ContainerControlledLifetimeManager();
                case "hierarchical":
                case "hierarchicallifetimemanager":
                    return new HierarchicalLifetimeManager();
                case "perresolve":
                case "perresolvelifetimemanager":
                    return new PerResolveLifetimeManager();
                case "external":
                case "externallycontrolledlifetimemanager":
                    return new ExternallyControlledLifetimeManager();
                default:
                    return new TransientLifetimeManager();
            }
        }

        private Type ResolveType(string name)
        {
            switch (name)
            {
                case "int": return typeof(int);
                case "long": return typeof(long);
                case "bool": return typeof(bool);
                case "string": return typeof(string);
            }
            XmlElement alias = Children(_section, "alias").FirstOrDefault(a => a.GetAttribute("alias") == name);
            if (alias != null)
            {
                name = alias.GetAttribute("type");
            }
            Type type = Type.GetType(name);
            if (type == null)
            {
                var namespaces = Children(_section, "namespace").Select(n => n.GetAttribute("name")).ToList();
                type = Children(_section, "assembly").Select(a => Assembly.Load(a.GetAttribute("name")))
                    .SelectMany(a => namespaces.Select(n => a.GetType(n + "." + name))).FirstOrDefault(t => t != null);
            }
            if (type == null)
            {
                throw new ConfigurationErrorsException(string.Format("The unity section names the type '{0}', which cannot be found", name));
            }
            return type;
        }

        private static System.Collections.Generic.IEnumerable<XmlElement> Children(XmlElement parent, string name)
        {
            return parent.ChildNodes.OfType<XmlElement>().Where(e => name == null || e.LocalName == name);
        }
    }

    /// <summary>
    /// Loads a container's registrations from the &lt;unity&gt; section.
    /// </summary>
    public static class UnityContainerExtensions
    {
        /// <summary>
        /// Registers what the unnamed container of the program's &lt;unity&gt; section says.
        /// </summary>
        public static IUnityContainer LoadConfiguration(this IUnityContainer container)
        {
            var section = (UnityConfigurationSection)ConfigurationManager.GetSection(UnityConfigurationSection.SectionName);
            if (section == null)
            {
                throw new ConfigurationErrorsException("The program's configuration has no unity section");
            }
            section.Configure(container, null);
            return container;
        }
    }
}
