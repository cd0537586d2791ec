/*
 * Each call to Shit writes a fresh random value in [0, 1) to the Animator float parameter
 * "random".
 */
using UnityEngine;

public class ShittyfuckingScriptjusttogetaRandomvalueONCEandsetitasanimationvalueSMH: MonoBehaviour
{
    private Animator animator;
    private readonly System.Random random = new System.Random();

    public void Shit() {
        animator = GetComponent<Animator>();
        animator.SetFloat("random", (float)random.NextDouble());
    }
}
