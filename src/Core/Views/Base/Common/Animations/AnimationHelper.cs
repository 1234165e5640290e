using UnityEngine;

namespace Assets.Core.Views.Base.Common.Animations
{
    public static class AnimationHelper
    {
        /// <summary>
        /// Получает Animator Cliplength.
        /// </summary>
        /// <returns>Возвращает длину анимации названия клипа</returns>
        /// <param name="animator">The аниматор.</param>
        /// <param name="clipName">Clip name </param>
        public static float GetAnimationCliplength(this Animator animator, string clipName)
        {
            AnimationClip[] clips = animator.runtimeAnimatorController.animationClips;
            for (int i = 0, iMax = clips.Length; i < iMax; i++)
            {
                if (clips[i].name == clipName)
                    return clips[i].length;
            }
            return 0;
        }

        /// <summary>
        /// Whether the animator's controller has a clip of that name.
        /// </summary>
        public static bool HasClip(this Animator animator, string clipName)
        {
            var controller = animator.runtimeAnimatorController;
            if (controller == null)
                return false;

            foreach (var clip in controller.animationClips)
            {
                if (clip.name == clipName)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Получает Animator Alllength.
        /// </summary>
        /// <returns>возвращает длину анимации клипов</returns>
        /// <param name="animator">Аниматор.</param>
        public static float GetAllAnimationslength(this Animator animator)
        {
            AnimationClip[] clips = animator.runtimeAnimatorController.animationClips;
            int iMax = clips.Length;
            float sumLength = 0;
            for (int i = 0; i < iMax; i++)
            {
                sumLength += clips[i].length;
            }
            return sumLength;
        }

        /// <summary>
        /// Проверяет, является ли текущее состояние аниматора указанным.
        /// </summary>
        /// <returns><c>true</c>, если имя найдено, <c>false</c> в противном случае.</returns>
        /// <param name="animator">Аниматор.</param>
        /// <param name="name">Имя.</param>
        public static bool IsCurrent(this Animator animator, string name)
        {
            // Only layer 0 is checked, and during a transition the state being left is the one
            // compared.
            return animator.GetCurrentAnimatorStateInfo(0).IsName(name);
        }
    }
}
