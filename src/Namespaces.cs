// Sub_Dudect.cs and sub_memo.cs import these namespaces of the larger program and use nothing
// from them; declaring them lets the imports resolve.
namespace budc { }
namespace stdc { }
namespace budclass { }
