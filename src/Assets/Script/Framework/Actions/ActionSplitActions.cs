using System;
using UnityEngine;
using System.Reflection;

[ComponentDescription(Name = "Action Split Actions")]
public class ActionSplitActions : ActionBase
{
	// класс с методом проверок, пример: SettingData
	public UnityEngine.Object				ObjectClass;
	// метод - проверка, возвращающий булевское значение (bool), пример: CheckActive (метод класса SettingData)
	public string							SplitCheckMethod;

	// событие при положительной проверке
	public EventPoint						OnTrueAction		= new EventPoint();
	// событие при отрицательной проверке
	public EventPoint						OnFalseAction		= new EventPoint();

	protected override void DoActionImpl(GameObject sender)
	{
		Type type = ObjectClass.GetType(); // тип класса
		MethodInfo[] methods = type.GetMethods(); // все методы класса
		
		foreach (MethodInfo method in methods)
		{
			// Only the first public method with this name is called, with no arguments, and its
			// result is cast to bool. If no method matches, neither event is raised.
			if (method.Name == SplitCheckMethod)
			{
				bool result = (bool)method.Invoke(ObjectClass, null);

				if (result)
				{
					OnTrueAction.Raise(sender);
				}
				else
				{
					OnFalseAction.Raise(sender);
				}

				return;
			}
		}
	}
}
