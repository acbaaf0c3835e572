using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;

namespace BradaVan;

/// <summary>
/// An assembly context that can store dependencies.
/// </summary>
public class AssemblyContext : AssemblyLoadContext
{
	/// <summary>
	/// Creates a new assembly context.
	/// </summary>
	/// <param name="name">The context's name.</param>
	public AssemblyContext(string name) : base(name, false) {
		this.dependencies = new List<AssemblyContext>();
	}

	/// <summary>
	/// Adds a dependency to this assembly context to be loaded.
	/// </summary>
	/// <param name="context">The dependency context.</param>
	public void AddDependency(AssemblyContext context) {
		this.dependencies.Add(context);
	}

	/// <summary>
	/// Sealed so subclasses extend lookup only through LoadAssembly; the order is assemblies
	/// already in this context, then this context, then each dependency in the order it was added.
	/// </summary>
	protected sealed override Assembly? Load(AssemblyName assemblyName) {
		Assembly? found = Assemblies.FirstOrDefault(a => {
			return AssemblyName.ReferenceMatchesDefinition(a.GetName(), assemblyName);
		});

		if(found != null) return found;

		found = LoadAssembly(assemblyName);

		if(found != null) return found;

		foreach(AssemblyContext dependency in this.dependencies) {
			// A dependency is asked only for its own LoadAssembly, not its already-loaded
			// assemblies or its own dependencies.
			found = dependency.LoadAssembly(assemblyName);
			if(found != null) return found;
		}

		return null;
	}

	/// <summary>
	/// Loads this context's assemblies.
	/// </summary>
	protected virtual Assembly? LoadAssembly(AssemblyName assemblyName) => null;

	private readonly List<AssemblyContext> dependencies;
}
