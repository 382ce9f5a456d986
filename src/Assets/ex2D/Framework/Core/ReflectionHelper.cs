/*
 * Finds types by reflection: concrete subclasses of ActionBase and ComponentBase, event points on
 * components, editor classes keyed by the type they edit, and non-system assemblies. It can also
 * invoke a method by name.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

public static class ReflectionHelper
{
    /// <summary>
    /// Both lists are filled on first use. Their getters return copies, so callers cannot alter the
    /// cache.
    /// </summary>
    static List<Type> m_availableActionTypes = null;
    static List <Type> m_availableComponentTypes;

    public static List<Type> GetAvailableTypesWithBase<Base> ()
    {
        var types = new List<Type>();

        // Only the assembly that defines Base is scanned. Abstract types and Base itself are
        // excluded.
        var currAssembly = Assembly.GetAssembly(typeof(Base));
        var allTypes = currAssembly.GetTypes ();
        foreach ( Type type in allTypes ) {
            if(type.IsAbstract) {
                continue;
            }

            if (type != typeof(Base) && typeof (Base).IsAssignableFrom (type)) {
                types.Add (type);
            }
        }
        return types;
    }


    public static List<Type> GetAllFrameworkActions() {
        if(m_availableActionTypes==null) {
            m_availableActionTypes = GetAvailableTypesWithBase<ActionBase>();
		}
        return new List<Type>(m_availableActionTypes);
    }
    
    public static List<Type> GetAllFrameworkComponents() {
		if(m_availableComponentTypes==null) {
	        m_availableComponentTypes = GetAvailableTypesWithBase<ComponentBase>();
		}
        return new List<Type>(m_availableComponentTypes);
    }
	
	public static List<EventPointDesc> GetComponentEventPoints(object component) {
		if(component==null) {
			return null;
		}
		List<EventPointDesc> result = null;
		// An IEventsProvider's own list wins. Otherwise, public instance fields declared exactly
		// as EventPoint are collected under their field names. The method returns null for a null
		// component or when nothing is found.
		if(component is IEventsProvider) {
			
			IEventsProvider prov = component as IEventsProvider;
			var descs = prov.EventPoints;
			if(descs!=null) {
				result = new List<EventPointDesc>(descs);
			}
			
		} else {
			
			var type = component.GetType();
			var fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public);
			foreach(var field in fields) {
				if(field.FieldType==typeof(EventPoint)) {
					if(result==null) {
						result = new List<EventPointDesc>();
					}
					result.Add(new EventPointDesc {
						Name=field.Name,
						EventPoint=(EventPoint)field.GetValue(component)
					});
				}
			}
		}
		
		return result;
	}
	
	public static void EnumerateEventPoints(object component, Action<EventPointDesc> callback) {
		var descs = GetComponentEventPoints(component);
		if(descs!=null) descs.ForEach(callback);
	}
	
    public static void TryInvokeDynamic_Method(object obj, string methodName, params object[] methodParameters) {
	
        Type objType = obj.GetType();
        // Finds the method by name, public or not. An overloaded name makes GetMethod throw. An
        // empty argument array is passed as null.
        MethodInfo methodInfo = objType.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (methodInfo != null) {
            object[] methodParamsPassed = (methodParameters == null) ? null : (methodParameters.Length == 0) ? null : methodParameters;
			
            methodInfo.Invoke(obj, methodParamsPassed);
        }
		else {
			Debug.LogWarning(Logs.Fmt("Can't call {0}.{1} - method not exists", obj, methodName));
		}
    }

	// Editors
	public static Type GetEditorType(Type editorBaseType, Type t) {
		// Walks up the base-type chain until it finds a type whose direct base is a constructed
		// generic of editorBaseType, and returns that type. For Sub : MyEditor : Editor<Foo> it
		// returns MyEditor. The walk stops at types whose base is, or derives directly from, the
		// root object type.
		Type editorType = null;
		var tmpType = t;
		do {
			var baseType = tmpType.BaseType;
			if(baseType==null || baseType.BaseType==null) {
				break;
			}
			
			if(baseType.IsGenericType && baseType.GetGenericTypeDefinition()==editorBaseType) {
				editorType = tmpType;
			} else {
				tmpType = baseType;
			}

		} while (editorType==null);
		return editorType;
	}
	
	public static Dictionary<Type, Type> GetAllGenericEditors(Type editorBaseType) {
		var res = new Dictionary<Type, Type>();
		var currAssembly = Assembly.GetAssembly(editorBaseType);
		var allTypes = currAssembly.GetTypes();
		foreach(Type t in allTypes) {
			var editorType = GetEditorType(editorBaseType, t);
			// Keeping only types that are their own result drops subclasses of an editor. A second
			// editor for the same generic argument makes Add throw.
			if(editorType==t) {
				var genericArgumentType = editorType.BaseType.GetGenericArguments()[0];
				res.Add(genericArgumentType, editorType);
			}
		}
		return res;
	}

    /// <summary>
    /// Enumerates lazily and skips assemblies whose full name starts with System, Unity or Mono.
    /// </summary>
    public static IEnumerable<Assembly> GetAvailableAssemblies() {
        var targets = AppDomain.CurrentDomain.GetAssemblies();
        foreach(Assembly assembly in targets) {
            var assemblyName = assembly.GetName().FullName;
            if(assemblyName.StartsWith("System") || assemblyName.StartsWith("Unity") || assemblyName.StartsWith("Mono")) {
                continue;
            }

            yield return assembly;
        }
    }

    public class ActionEntry {
        public Type type;
        public string name;
        public string description;
    }
}
