/*
 * Holds an optional preload coroutine given at construction; PreLoad returns it, or a routine that
 * ends at once when null was passed.
 */
using System.Collections;

public class SceneContext : ISceneContext
{
    private IEnumerator mPreload;

    public SceneContext(IEnumerator preload)
    {
        mPreload = preload;
    }

    public IEnumerator PreLoad()
    {
        if (mPreload == null)
        {
            return NoneRoutine();
        }

        return mPreload;
    }

    private IEnumerator NoneRoutine()
    {
        yield break;
    }
}
