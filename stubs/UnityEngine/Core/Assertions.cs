// Stand-in for UnityEngine.Assertions (the Unity engine cannot be had here): Assert's checks, which
// log an assertion failure (or throw AssertionException when raiseExceptions is set). As in Unity
// they are compiled only where UNITY_ASSERTIONS is defined.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine.Assertions {
    public class AssertionException : Exception {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) {
        }
    }

    public static class Assert {
        public static bool raiseExceptions;

        [Conditional("UNITY_ASSERTIONS")]
        public static void IsTrue(bool condition) {
            IsTrue(condition, null);
        }

        [Conditional("UNITY_ASSERTIONS")]
        public static void IsTrue(bool condition, string message) {
            if (!condition) {
                Fail("Value was False", message);
            }
        }

        [Conditional("UNITY_ASSERTIONS")]
        public static void IsFalse(bool condition) {
            IsFalse(condition, null);
        }

        [Conditional("UNITY_ASSERTIONS")]
        public static void IsFalse(bool condition, string message) {
            if (condition) {
                Fail("Value was True", message);
            }
        }

        [Conditional("UNITY_ASSERTIONS")]
        public static void IsNull(object value) {
            IsNull(value, null);
        }

        [Conditional("UNITY_ASSERTIONS")]
        public static void IsNull(object value, string message) {
            if (!IsNullLike(value)) {
                Fail("Value was not Null", message);
            }
        }

        [Conditional("UNITY_ASSERTIONS")]
        public static void IsNotNull(object value) {
            IsNotNull(value, null);
        }

        [Conditional("UNITY_ASSERTIONS")]
        public static void IsNotNull(object value, string message) {
            if (IsNullLike(value)) {
                Fail("Value was Null", message);
            }
        }

        [Conditional("UNITY_ASSERTIONS")]
        public static void AreEqual<T>(T expected, T actual) {
            AreEqual(expected, actual, null);
        }

        [Conditional("UNITY_ASSERTIONS")]
        public static void AreEqual<T>(T expected, T actual, string message) {
            if (!EqualityComparer<T>.Default.Equals(expected, actual)) {
                Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message);
            }
        }

        [Conditional("UNITY_ASSERTIONS")]
        public static void AreNotEqual<T>(T expected, T actual) {
            AreNotEqual(expected, actual, null);
        }

        [Conditional("UNITY_ASSERTIONS")]
        public static void AreNotEqual<T>(T expected, T actual, string message) {
            if (EqualityComparer<T>.Default.Equals(expected, actual)) {
                Fail("Values are equal.\nExpected: " + expected + " != " + actual, message);
            }
        }

        private static bool IsNullLike(object value) {
            Object engineObject = value as Object;
            return value == null || (!ReferenceEquals(engineObject, null) && engineObject == null);
        }

        private static void Fail(string message, string userMessage) {
            if (raiseExceptions) {
                throw new AssertionException(message, userMessage);
            }
            Debug.LogAssertion(userMessage == null ? "Assertion failed. " + message : "Assertion failed. " + message + "\n" + userMessage);
        }
    }
}
