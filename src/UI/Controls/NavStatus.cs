/*
 * Four status values that a navigation item can show.
 */
namespace ScolarBudget.UI.Controls;

internal enum NavStatus { None, Done, Wip, Todo }
