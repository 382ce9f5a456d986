using System.Collections.Generic;
using UnityEngine;

public interface IKidnerController
{
    void SetYorKinder( List<GameObject> kinders );
}
