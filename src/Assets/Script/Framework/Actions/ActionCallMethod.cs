/*
 * Calls a public static method, chosen by name through reflection, with arguments stored in
 * serialized entries. The type is kept as an assembly tag plus a full name, and GetRealType turns
 * it back into a Type. SetUsedType selects the first suitable method, and SetMethod rebuilds
 * CallParameters from that method's signature. At run time DoActionImpl resolves the type and
 * method again and invokes the method with the stored values. GetSuitableTypes builds a sorted
 * list of the types in the two scanned assemblies that offer callable methods, once, and caches
 * it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

[ComponentDescription( Name = "Call Method", TargetUnused = true )]
public class	ActionCallMethod : ActionBase
{
	public enum	AssemblyType		{ Unknown, Engine, Local }
	
	/// <summary>
	/// TypeNames runs parallel to Types: the same index gives the same type, as filled in
	/// GetSuitableTypes.
	/// </summary>
	public class	SuitableTypeEntries
	{
		public	string[]			TypeNames;
		
		public	List < Type >		Types = new List < Type >();
	}
	
	/// <summary>
	/// Holds a type in a serializable form, as an assembly kind plus a full name, rather than as a
	/// Type object.
	/// </summary>
	[Serializable]
	public class	TypeEntry
	{
		public	AssemblyType		AssemblyOfType = AssemblyType.Unknown;
	
		public	string				TypeName = string.Empty;
		
		/// <summary>
		/// Only types from ActionBase's assembly or from Application's assembly are accepted. Any
		/// other type throws before TypeName is changed.
		/// </summary>
		public	void				SetType( Type t )
										{
											Assembly	asm = t.Assembly;
											
											if ( asm == typeof( ActionBase ).Assembly )
												AssemblyOfType = AssemblyType.Local;
											else if ( asm == typeof( Application ).Assembly )
												AssemblyOfType = AssemblyType.Engine;
											else
												throw new ArgumentException( string.Format( "Can't use this type [{0}] - assembly !", t ) );
											
											TypeName = t.FullName;
										}
		
		/// <summary>
		/// This reverses SetType. It throws InvalidOperationException when the assembly is Unknown,
		/// when the name is empty, or when the name is not found in that assembly.
		/// </summary>
		public	Type				GetRealType()
										{
											Assembly	asm = null;
											
											switch ( AssemblyOfType )
											{
												case AssemblyType.Local:	asm = typeof( ActionBase ).Assembly; break;
												case AssemblyType.Engine:	asm = typeof( Application ).Assembly; break;
												
												case AssemblyType.Unknown:	throw new InvalidOperationException( "Attempt to GetType, but assembly is unknown !" );
											}
											
											if ( string.IsNullOrEmpty( TypeName ) )
												throw new InvalidOperationException( "Attempt to GetType, but TypeName is unknown !" );
											
											Type		t = asm.GetType( TypeName );
											
											if ( t == null )
												throw new InvalidOperationException( string.Format( "Fail to GetType( '{0}' ) when assembly is [{1}]", TypeName, AssemblyOfType ) );
											
											return t;
										}
	}
	
	public	enum ParameterType		{ Unknown, Integer, Float, String, Object }
	
	[Serializable]
	public class	ParameterEntry
	{
		public	string				Name = string.Empty;
		
		public	ParameterType		ParameterType = ParameterType.Integer;
		
		public	int					IntParam = 0;
		
		public	string				StringParam = string.Empty;
		
		public	float				FloatParam = 0;
		
		public	Object				ObjectParam = null;
		
		/// <summary>
		/// Returns the field that matches ParameterType, boxed. Unknown yields null.
		/// </summary>
		public	object				GetParam()
										{
											object		val = null;
											
											switch( ParameterType )
											{
												case ParameterType.Integer: val = IntParam; break;
												case ParameterType.Float: val = FloatParam; break;
												case ParameterType.String: val = StringParam; break;
												case ParameterType.Object: val = ObjectParam; break;
											}
											
											return val;
										}
	}
	
	public	TypeEntry				UsedType = new TypeEntry();
	
	public	string					MethodName = string.Empty;
	
	public	List < ParameterEntry >	CallParameters = new List < ParameterEntry >();
						
	string[]						m_methodsList = null;
	
	/// <summary>
	/// The target is ignored, since the method is invoked without an instance. Nothing happens
	/// until both a type and a method name are set.
	/// </summary>
	protected override void			DoActionImpl( GameObject target )
										{
											if ( string.IsNullOrEmpty( UsedType.TypeName ) || string.IsNullOrEmpty( MethodName ) )
												return;
											
											Type		t = UsedType.GetRealType();
											
											// Type.GetMethod with only a name throws
											// AmbiguousMatchException when the type has more than
											// one overload of that name.
											MethodInfo	methodInfo = t.GetMethod( MethodName );
											
											if ( methodInfo == null )
												throw new InvalidOperationException( string.Format( "Can't call method [{0}] on [{1}]", MethodName, t ) );
											
											if ( CallParameters.Count == 0 )
											{
												// The instance is null, so only static methods can
												// run, which is all GetSuitableMethods offers. Null
												// arguments match a parameterless method.
												methodInfo.Invoke( null, null );
											}
											else
											{
												// Arguments follow the order of CallParameters,
												// which SetMethod built in the method's declared
												// parameter order.
												object[]		real_params = new object[ CallParameters.Count ];
												
												for ( int i = 0; i < CallParameters.Count; ++i )
													real_params[ i ] = CallParameters[ i ].GetParam();
												
												methodInfo.Invoke( null, real_params );
											}
										}
	
	/// <summary>
	/// After the type changes, the first suitable method is selected, or none when the list is
	/// empty. That choice rebuilds the parameter entries through SetMethod.
	/// </summary>
	public	void					SetUsedType( Type t )
										{
											UsedType.SetType( t );
											
											string[]	methods = SuitableMethods;
											
											SetMethod( methods.Length > 0 ? methods[ 0 ] : string.Empty );
										}
	
	/// <summary>
	/// Gives method names in the order returned by GetMethods, so overloads appear as repeated
	/// names. The array is empty when no type is set.
	/// </summary>
	public	string[]				SuitableMethods
										{
											get
											{
												if ( string.IsNullOrEmpty( UsedType.TypeName ) )
													return new string[] {};
												
												List < MethodInfo >		mthList = GetSuitableMethods( UsedType.GetRealType() );
												string[]				mthNames = new string[ mthList.Count ];
												
												for ( int i = 0; i < mthList.Count; ++i )
													mthNames[ i ] = mthList[ i ].Name;
												
												return mthNames;
											}
										}
	
	/// <summary>
	/// Creates an entry named after the parameter and marks int, float and string parameters with
	/// the matching kind.
	/// </summary>
	static ParameterEntry		ParamEntryFromInfo( ParameterInfo paramInfo )
										{
											Type				pType = paramInfo.ParameterType;
											ParameterEntry		pEntry = new ParameterEntry(){ Name = paramInfo.Name };
											
											if ( pType == typeof( int ) )
												pEntry.ParameterType = ParameterType.Integer;
											else if ( pType == typeof( float ) )
												pEntry.ParameterType = ParameterType.Float;
											else if ( pType == typeof( string ) )
												pEntry.ParameterType = ParameterType.String;
											
											if ( pEntry.ParameterType == ParameterType.Unknown )
												throw new InvalidOperationException( string.Format( "Unsupported parameter type [{0}]", pType ) );
											
											return pEntry;
										}
	
	/// <summary>
	/// Passing the current name returns at once and keeps the existing entries and their edited
	/// values. Otherwise the name and list are cleared first, so a throw leaves no method selected.
	/// Example: choosing Foo(int a, string b) gives entries a as Integer and b as String.
	/// </summary>
	public	void					SetMethod( string methodName )
										{
											if ( methodName == MethodName )
												return;
											
											MethodName = string.Empty;
											CallParameters.Clear();
											
											if ( !string.IsNullOrEmpty( methodName ) )
											{
												Type		t = UsedType.GetRealType();
												
												MethodInfo	mInfo = t.GetMethod( methodName );
												
												if ( mInfo == null )
													throw new ArgumentException( string.Format( "Can't set method [{0}] form type [{1}]", methodName, UsedType.TypeName ) );
												
												foreach ( ParameterInfo pInfo in mInfo.GetParameters() )
													CallParameters.Add( ParamEntryFromInfo( pInfo ) );
												
												MethodName = methodName;
											}
										}
			
	/// <summary>
	/// Returns true only if every parameter is int, float or string. A method with no parameters
	/// passes.
	/// </summary>
	static bool					CanCall( MethodInfo mi )
										{
											foreach ( ParameterInfo pInfo in mi.GetParameters() )
											{
												if ( pInfo.ParameterType != typeof( int ) &&
													 pInfo.ParameterType != typeof( float ) &&
													 pInfo.ParameterType != typeof( string ) )
													return false;
											}
											
											return true;
										}
	
	/// <summary>
	/// Collects public static methods that CanCall accepts. Property accessors are excluded by
	/// their special name and get_ or set_ prefix.
	/// </summary>
	static List < MethodInfo >	GetSuitableMethods( Type t )
										{
											List < MethodInfo >	mthList = new List < MethodInfo >();
											
											MethodInfo[]	allMethods = t.GetMethods( BindingFlags.InvokeMethod |
																					   BindingFlags.Static |
																					   BindingFlags.Public );
											
											if ( allMethods.Length > 0 )
											{
												Predicate < MethodInfo >	isProperty = ( MethodInfo m ) => { return m.IsSpecialName && ( m.Name.StartsWith( "get_" ) || m.Name.StartsWith( "set_" ) ); };
												
												foreach ( MethodInfo m in allMethods )
												{
													if ( !isProperty( m ) && CanCall( m ) )
														mthList.Add( m );
												}
											}
											
											return mthList;
										}

	/// <summary>
	/// Built on the first GetSuitableTypes call and shared by all instances. It is never rebuilt
	/// afterwards.
	/// </summary>
	static SuitableTypeEntries	m_suitableTypes = null;
	
	public static SuitableTypeEntries	GetSuitableTypes()
										{
											if ( m_suitableTypes == null )
											{
												m_suitableTypes = new SuitableTypeEntries();
												
												// A type qualifies when it has at least one suitable
												// method.
												Action< Assembly >	inspectAssembly = delegate( Assembly asm )
																						{
																							foreach ( Type t in asm.GetTypes() )
																							{
																								if ( GetSuitableMethods( t ).Count > 0 )
																									m_suitableTypes.Types.Add( t );
																							}
																						};
												
												inspectAssembly( typeof( ActionBase ).Assembly );
												inspectAssembly( typeof( Application ).Assembly );
												
												// Types are sorted by full name, and TypeNames is
												// filled in the same order so the same index matches
												// in both.
												m_suitableTypes.Types.Sort( delegate( Type t1, Type t2 ){ return t1.FullName.CompareTo( t2.FullName ); } );
												
												m_suitableTypes.TypeNames = new string[ m_suitableTypes.Types.Count ];
												
												for ( int i = 0; i < m_suitableTypes.Types.Count; ++i )
													m_suitableTypes.TypeNames[ i ] = m_suitableTypes.Types[ i ].FullName;
											}
											
											return m_suitableTypes;
										}
}
