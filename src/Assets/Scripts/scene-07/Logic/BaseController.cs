/*
 * A shared base holding the kinder objects each controller receives through SetKinders.
 */
using static GEvents;
using UnityEngine;
using System.Collections.Generic;

public class BaseController : ComponentBase 
{
    protected List<GameObject> m_kinders = null;
}
