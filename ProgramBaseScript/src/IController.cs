/*
 * Base for controllers: Enable attaches handlers and Disable detaches them.
 */
using UnityEngine;

public abstract class IController
{
    public abstract void Enable();

    public abstract void Disable();
}
