/*
 * Empty Unity component whose Start and Update hooks do nothing.
 */
using UnityEngine;

namespace Assets.Scripts.Tests
{
 public class TestBattle : MonoBehaviour
 {
  void Start()
  {

  }

  void Update()
  {

  }
 }
}
