/*
 * Owns the list of input devices, updates each enabled one every frame, and turns the touch
 * batches they raise into TouchBegan, TouchUpdated and TouchEnded events. Devices report through
 * NotifyInput, which maps each touch uid to a small index kept while the touch is active, so a
 * touch must begin before it can update or end. Devices are found, added, removed and enumerated
 * through the GEvents events declared here, which the handler methods at the bottom answer.
 * GetDevice combines lookup and registration.
 */
using System;
using System.Collections.Generic;
using static GEvents;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// Touch input and devices management. Collect input data from active devices
/// and distribute it between input consumer.
/// </summary>
[RequireComponent(typeof(AutoSubscriber))]
public class TouchController : MonoBehaviour
{
    /// <summary>
    /// Base input device, all input devices need implement this class interface
    /// </summary>
    public abstract class InputDevice
    {
        /// <summary>
        /// Method called by TouchController each frame for active devices
        /// </summary>
        public abstract void UpdateState();

        /// <summary>
        /// Registers callback, that will be called when TouchController
        /// check devices for new input
        /// </summary>
        /// <param name="callback">
        /// Callback to add, may be single touch or multi touch input. Callback routine
        /// must have 1 parameter - array of Touch objects
        /// </param>
        public void AddInputCallback( Action<TouchData[]> callback )
        {
            // Callbacks are kept in registration order and never removed; TouchController adds
            // NotifyInput here.
            m_inputCallbacks.Add(callback);
        }

        /// <summary>
        /// Enabled/disable device.
        /// </summary>
        public bool IsEnabled 
        {
            get { return m_isEnabled; }
            set { m_isEnabled = value; }
        }

        /// <summary>
        /// raises TouchController's input event, all registered callbacks got called.
        /// </summary>
        protected void RaiseInput(TouchData[] touches)
        {
            // Every callback receives the same array instance.
            m_inputCallbacks.ForEach( (callback) => callback(touches) );
        }

        private List<Action<TouchData[]>> m_inputCallbacks = new List<Action<TouchData[]>>();
        /// <summary>
        /// Devices start enabled; TouchController skips UpdateState for disabled ones.
        /// </summary>
        private bool m_isEnabled = true;
    }

    [EventDescription(HandlerRequirement=HandlerRequirementType.Required)]
    public class GetDeviceInstance : FuncEvent<GetDeviceInstance, InputDevice>
    {
        public Type DeviceType;

        /// <summary>
        /// strong typed call method
        /// </summary>
        /// <returns>found input device</returns>
        public static T Call<T>() where T : TouchController.InputDevice
        {
            // The handler matches the exact runtime type, so the cast succeeds whenever a device
            // is found, and a null result stays null.
            return (T)FuncEvent<GetDeviceInstance, InputDevice>.Call(new TouchController.GetDeviceInstance() { DeviceType = typeof(T) } );
        }
    }

    /// <summary>
    /// Event, register new device
    /// </summary>
    [EventDescription(HandlerRequirement=HandlerRequirementType.Required)]
    public class RegisterDevice : ActionEvent<RegisterDevice>
    {
        public Type DeviceType;
        /// <summary>
        /// Used in preference to DeviceType when set; otherwise DeviceType is instantiated through
        /// its parameterless constructor.
        /// </summary>
        public Func<InputDevice> DeviceConstructor;
    }

    /// <summary>
    /// Event, unregister device
    /// </summary>
    [EventDescription(HandlerRequirement=HandlerRequirementType.Required)]
    public class UnregisterDevice : ActionEvent<UnregisterDevice>
    {
        public Type DeviceType;
    }

    /// <summary>
    /// Event, iterate through all active devices
    /// </summary>
    [EventDescription(HandlerRequirement=HandlerRequirementType.Required)]
    public class ForEachDeviceInstance : ActionEvent<ForEachDeviceInstance>
    {
        /// <summary>
        /// Receives every registered device, whether enabled or not.
        /// </summary>
        public Action<InputDevice> Callback;
    }

    /// <summary>
    /// Devices are matched by exact type. Registering the same type twice keeps both, and lookups
    /// return the first.
    /// </summary>
    private List<InputDevice> m_devices = new List<InputDevice>();

    /// <summary>
    /// Requests device object. If device not found.. it will be registered automaticaly
    /// </summary>
    public static T GetDevice<T>() where T : TouchController.InputDevice
    {
        T dev = TouchController.GetDeviceInstance.Call<T>();

        if (dev == null)
        {
            // Registration by type alone uses Activator.CreateInstance, so T needs a parameterless
            // constructor.
            GEvents.ActionEvent<RegisterDevice>.Call(new RegisterDevice() { DeviceType = typeof(T), });
            
            dev = TouchController.GetDeviceInstance.Call<T>();
        }

        return dev;
    }

    /// <summary>
    /// Adds the mouse device and hooks every device in the list to NotifyInput.
    /// </summary>
    private void Start ()
    {
        InputDeviceMouse mouse = new InputDeviceMouse();
        m_devices.Add(mouse);

        m_devices.ForEach( (dev) => 
            {
                dev.IsEnabled = true;
                dev.AddInputCallback(NotifyInput);
            } 
        );
    }

    /// <summary>
    /// Disposes devices that implement IDisposable but leaves them in the list.
    /// </summary>
    private void OnDisable()
    {
        m_devices.ForEach( (dev) => 
            {
                var disp = dev as IDisposable;
                if (disp != null)
                {
                    disp.Dispose();
                }
            } 
        );
    }

    private class TouchIndex
    {
        public int Uid;
        public int Index;
    }

    /// <summary>
    /// Holds active touches only: an entry is added on Began and removed on Ended.
    /// </summary>
    private List<TouchIndex> m_touchIndices = new List<TouchIndex>();

    /// <summary>
    /// Throws if the uid already has an active touch.
    /// </summary>
    private int GetBeganTouchIndex(int uid)
    {
        if (m_touchIndices.Exists( (i) => i.Uid == uid ))
        {
            throw new BrokenLogicException("Touch with uid:{0} already exists !", uid);
        }

        // The new index is one above the largest in use, so gaps are not refilled. With indices 0
        // and 2 active, the next touch gets 3; once every touch has ended, the next gets 0.
        int touchIndex = -1;
        m_touchIndices.ForEach( (i) => touchIndex = Mathf.Max(touchIndex, i.Index) );
        touchIndex++;

        m_touchIndices.Add(new TouchIndex() { Uid = uid, Index = touchIndex, } );

        return touchIndex;
    }

    /// <summary>
    /// Throws if the uid was never begun or has already ended.
    /// </summary>
    private int GetUpdateTouchIndex(int uid)
    {
        TouchIndex ti = m_touchIndices.Find( (i) => i.Uid == uid );

        if (ti == null)
        {
            throw new BrokenLogicException("Touch with uid:{0} isn't began", uid);
        }
        return ti.Index;
    }

    /// <summary>
    /// Frees the uid's entry and returns its index; throws like GetUpdateTouchIndex if the uid is
    /// not active.
    /// </summary>
    private int GetEndedTouchIndex(int uid)
    {
        TouchIndex ti = m_touchIndices.Find( (i) => i.Uid == uid );

        if (ti == null)
        {
            throw new BrokenLogicException("Touch with uid:{0} isn't began", uid);
        }

        m_touchIndices.Remove(ti);
        return ti.Index;
    }

    private void NotifyInput(TouchData[] touches)
    {
        if (touches == null || touches.Length < 0)
        {
            return;
        }

        foreach( var t in touches )
        {
            // An index lookup that throws stops processing of the rest of the batch.
            switch (t.State)
            {
                case TouchState.Began:
                GEvents.ActionEvent<InputEvents.TouchBegan>.Call(new InputEvents.TouchBegan() 
                    { 
                        Position = t.Position, 
                        TouchUid = t.Uid, 
                        TouchIndex = GetBeganTouchIndex(t.Uid) 
                    });
                 break;
                case TouchState.Updated:
                GEvents.ActionEvent<InputEvents.TouchUpdated>.Call(new InputEvents.TouchUpdated() 
                    { 
                        Delta = t.DeltaPosition, 
                        Position = t.Position, 
                        TouchUid = t.Uid, 
                        TouchIndex = GetUpdateTouchIndex(t.Uid) 
                    });
                 break;

                case TouchState.Ended:
                GEvents.ActionEvent<InputEvents.TouchEnded>.Call(new InputEvents.TouchEnded() 
                    { 
                        Position = t.Position, 
                        TouchUid = t.Uid, 
                        TouchIndex = GetEndedTouchIndex(t.Uid) 
                    });
                 break;
            }
        }
    }

    private void Update ()
    {
        // Only enabled devices are polled, and a device may disable itself inside its own
        // UpdateState.
        m_devices.ForEach( (dev) => { if (dev.IsEnabled) dev.UpdateState(); } );
    }

    [EventHandler] InputDevice HandleGetDeviceInstance( TouchController.GetDeviceInstance ev )
    {
        // Exact type match; returns null when no such device is registered.
        return m_devices.Find( (d) => d.GetType() == ev.DeviceType );
    }

    [EventHandler] void HandleRegisterDevice( TouchController.RegisterDevice ev )
    {
        InputDevice dev = null;
        if (ev.DeviceConstructor != null)
        {
            dev = ev.DeviceConstructor();
        }
        else if (ev.DeviceType != null)
        {
            // Throws if the type has no parameterless constructor.
            object inst = Activator.CreateInstance(ev.DeviceType);
            if (inst is InputDevice)
            {
                dev = inst as InputDevice;
            }
            else
            {
                // An instance that is not an InputDevice is logged and dropped.
                Debug.LogError(string.Format("Device is not input device [{0}]", inst.GetType()));
            }
        }

        if (dev != null)
        {
            dev.AddInputCallback(NotifyInput);
            dev.IsEnabled = true;
            m_devices.Add(dev);
        }
    }

    [EventHandler] void HandleUnregisterDevice( TouchController.UnregisterDevice ev )
    {
        // Removes every device of that exact type.
        m_devices.RemoveAll( (d) => ev.DeviceType == d.GetType() );
    }

    [EventHandler] void HandleForEachDeviceInstance( TouchController.ForEachDeviceInstance ev )
    {
        m_devices.ForEach(ev.Callback);
    }
}
