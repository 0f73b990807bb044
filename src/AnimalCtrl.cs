using UnityEngine;

[ExecuteAlways]
public class AnimalCtrl : MonoBehaviour
{
    private Animator animator;

    [SerializeField] private AnimalType animalType;

    /// <summary>
    /// The order must match the AnimalType values, because the cast int indexes this array. State
    /// names must exist on animator layer 0.
    /// </summary>
    private readonly string[] animations = new[] {
        "BabyChick", "Chicken", "Cow", "Duck", "Piggy", "Sheep"
    };

    private int currentAnimalType = -1;

    void Start()
    {
        animator = GetComponent<Animator>();
        UpdateAnimation();
    }

    void Update()
    {
        if (currentAnimalType != (int)animalType)
        {
            UpdateAnimation();
        }
    }

    void UpdateAnimation()
    {
        // This is stored before the guard, so a failed play is not retried until the type changes
        // again.
        currentAnimalType = (int)animalType;

        if (animator && animator.isActiveAndEnabled && currentAnimalType >= 0 && currentAnimalType < animations.Length)
        {
            animator.Play(animations[currentAnimalType], 0, 0f);
        }
    }

    void OnValidate()
    {
        // OnValidate runs in the editor; only refresh here when not in play mode
        if (!Application.isPlaying)
        {
            animator = GetComponent<Animator>();
            UpdateAnimation();
            // force an Animator update so you can see in Scene view immediately
            if (animator && animator.isActiveAndEnabled)
                animator.Update(0f);
        }
    }

}
