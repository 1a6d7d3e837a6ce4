using System;

namespace TORLENIA.TimeSeries {
public class Tree {

        byte           branch;    // branching factor of the tree
        int            depth;     // (max) depth of the tree
        int[]          max_weight=null;  // the max weight of the tree at each depth (array)
        Node           root=null; // tree root node
 
        // constructor
        public Tree(byte b, int d) {
                this.branch = b;
                this.depth  = d;
                this.max_weight = new int[this.depth];
                for(int i=0; i<this.depth; i++)
                    max_weight[i] = 0;
        } 
        
        public Node Root {
                get { return root;}
        }
        public byte Branch {
                set { this.branch = value;}
                get { return this.branch;}
        }
        public int Depth {
                set { this.depth = value;}
                get { return this.depth;}
        }
        public int[] MaxWeight {
                get { return this.max_weight;}
        }
        // insert data in the tree
        public void Insert(byte[] data, int offset) {
                byte d = 0;
                Node temp = null;

                // first insertion
                if(root == null)
                        root = new Node(branch,0,0);
                temp = root;

                // insert nodes in the right branches
                for(byte i=0; i<depth; i++) {
                        // Reads exactly depth symbols starting at data[0], so data must be at
                        // least depth long, with each symbol between 1 and branch.
                        d = (byte) data[i];
                        if(temp.children[d-1] == null) { // insert a new child node
                                Node n = new Node(branch,d,(byte)(i+1));
                                (temp.children[d-1]) = n;
                                temp.children[d-1].offset.Add(offset);
                                temp.children[d-1].weight = 1;
                                temp.children[d-1].expected = 1;
                                temp.children[d-1].parent = temp;
                                temp = temp.children[d-1];
                                // max_weight[i] holds the largest weight seen at depth i+1; the
                                // array index is the loop index, not the node's depth.
                                if(max_weight[i] < 1)
                                    max_weight[i] = 1;
                        }
                        else { // found a places to insert the data
                                temp.children[d-1].weight++;
                                // expected mirrors weight for recorded nodes, so Predict's
                                // estimates are built on top of the observed counts.
                                temp.children[d-1].expected++;
                                if(max_weight[i] < temp.children[d-1].weight)// update max weight
                                    max_weight[i] = temp.children[d-1].weight;
                                temp.children[d-1].offset.Add(offset);
                                temp = temp.children[d-1];
                        }
                }
        }
        // insert the difference between two trees in another tree
        public void InsertDiff(byte[] data, int offset) {
                byte d = 0;
                Node temp;

                // first insertion
                if(root == null)
                        root = new Node(branch,0,0);
                temp = root;

                // insert nodes in the right branches
                for(byte i=0; i<depth; i++) {
                        d = (byte) data[i];
                        // Assumes the whole path was already created by Insert on this tree; a
                        // missing child throws. Weights may drop below zero, which is why
                        // GetMaxWeight compares absolute values.
                        temp.children[d-1].weight--;
                        temp.children[d-1].offset.Add(offset);
                        temp = temp.children[d-1];
                }
        }
        // count number of occurrence of some sub-string (a node path in the leaf direction)
        public int CountSubstring(int start_pos, int end_pos, byte[] substring) {
                Node temp;
                System.Collections.ArrayList substringNodes = new System.Collections.ArrayList();
                int count = 0;
                        
                // A path that starts at the root is looked up directly rather than searched for
                // beneath every node.
                if(start_pos == 0)
                    return GetWeight(end_pos,substring);

                // go to the position that we want to start searching for substring.
                substringNodes.Insert(0, root);
                // Breadth-first walk that collects the frontier of nodes at depth start_pos. Once
                // the first node at that depth reaches the head of the queue, every node left in
                // the queue is at that depth.
                do {
                    temp = (Node) substringNodes[0];
                    if(temp.depth >= start_pos) {  // found the node in the right position.
                        break;
                    }
                    else { // put the children in the queue
                        for(int i=0;i<branch;i++) {
                            if(temp.children[i] != null)
                                substringNodes.Insert(substringNodes.Count, temp.children[i]);
                        }
                    }
                    substringNodes.RemoveAt(0);
                } while(true);

                bool found=true;
                while(substringNodes.Count > 0) {  // searching for substrings breadth-first...
                    found = true;
                    temp = (Node) substringNodes[0];
                    for(int i=start_pos;i<=end_pos;i++) { // going down the path of this node
                        // Symbols are 1-based: symbol d is stored in children[d-1], so a zero
                        // symbol would index -1. The path must hold at least end_pos+1 symbols.
                        if(temp.children[substring[i]-1] != null) {
                             temp = temp.children[substring[i]-1];
                             // A negative expected marks a node that was added by Predict rather
                             // than by Insert, so a path through it does not count as an
                             // occurrence.
                             if(temp.expected < 0) {
                                found = false; 
                                break;
                             }
                        }
                        else {
                            found  = false;
                            break;
                        }
                    }// end of for:searching for the path of a node
                    if(found) // found an occurrence of the substring, count it.
                        count  += temp.weight;
                    substringNodes.RemoveAt(0);
                }// end of while:breadth-first search
                return count;
	}

        // predict the number of occurrence of each node based on subpath occurrences
        public void Predict(int size_ref, int size_test) {
                Node temp;
                System.Collections.ArrayList tempNodes = new System.Collections.ArrayList();
                double ratio = (double)size_test/(double)size_ref;
                        
                // go to the position that we want to start searching for the node.
                tempNodes.Insert(0, root);
                int acount=0,pcount=0;
                byte[] path = new byte[depth];
                bool found=false;
                int totalCount = GetTotalCount();
                int length=0;
                int p=0;
                while(tempNodes.Count > 0) {
                    temp = (Node) tempNodes[0];
                    for(int i=0;i<branch;i++) { // look at all children
                        found = false;
                        if(temp.children[i] == null) { // predicted node doesn't exist
                            Node newnode = new Node(branch,(byte)(i+1),(byte)(temp.depth+1));
                            (temp.children[i]) = newnode;
                            temp.children[i].weight = 0;
                            temp.children[i].parent = temp;
                            // cout prediction
                            Node temp2 = temp.children[i];
                            p = temp.children[i].depth-1;
                            if(temp.children[i].depth == 1)
                                temp.children[i].expected = 1; // prediction for a child of the root
                            else if(temp.children[i].depth == 2) {
                                temp2 = temp.children[i];
                                while(temp2 != root) { // extracting nodes in the path
                                        path[p] = temp2.data;
                                        p--;
                                        temp2 = temp2.parent;
                                }
                                acount = CountSubstring(1,1,path);
                                temp.children[i].expected = (int)(((double)temp.expected * 
                                            acount/totalCount*ratio));
                            }
                            else {
                                length = temp.children[i].depth-2;
                                temp2 = temp.children[i];
                                while(temp2 != root) { // extracting nodes in the path
                                        path[p] = temp2.data;
                                        p--;
                                        temp2 = temp2.parent;
                                }
                          while(!found) {
                                acount = 1;
                                pcount = 1;
                                // Multiplies the counts of every window of length+1 symbols along
                                // the path and divides by the counts of the overlapping windows of
                                // length symbols. For depth 4 and length 2 this gives
                                // count(0..2)*count(1..3)/count(1..2).
                                for(int j=0;j<temp.children[i].depth-length;j++) {
                                        acount *= CountSubstring(j,j+length,path);
                                        // A zero product means some window was never recorded, so
                                        // the window is shortened and the product is rebuilt on
                                        // the next pass of the while loop.
                                        if(acount == 0) { // subpath not recorded, select smaller subpath
                                                length--;
                                                if(length < 1) { // no subpath was recorded
                                                    acount = 1;
                                                    for(int k=0;k<temp.children[i].depth;k++) {
                                                        p = CountSubstring(k,k,path);
                                                        if(p > 0)  acount *= p;
                                                    }  
                                                    // Fallback when not even single-symbol windows are
                                                    // recorded: the product of the nonzero single-symbol
                                                    // counts is divided by totalCount raised to
                                                    // (depth-1). Setting pcount to zero keeps the later
                                                    // division from overwriting this value.
                                                    temp.children[i].expected = (int)((double)acount/System.Math.Pow(totalCount,
                                                                temp.children[i].depth-1)*ratio);  
                                                    pcount = 0;
                                                    found = true;
                                                }
                                                break;
                                        }
                                        if(j>0)  pcount *= CountSubstring(j,j+length-1,path);
                                }// end of for
                                if(acount != 0)
                                    found = true;
                            }// end of while
                            if(pcount != 0)
                                temp.children[i].expected = (int)((double)acount/pcount*ratio);
                        }// end of predict a node not recorded
                        // Predicted nodes keep expected at zero or below. CountSubstring skips any
                        // path that passes through a node whose expected is negative, and
                        // GetTotalCount sums expected over the root's children.
                        if(temp.children[i].expected > 0)
                            temp.children[i].expected = - temp.children[i].expected;
                        }// end of predicting node not yet recorded

                        if(temp.children[i].depth < depth) {
                            tempNodes.Insert(tempNodes.Count, temp.children[i]);
                        }// sow down prediction at the lowest leaf of the tree
                    }// end of for: go though all children
                    tempNodes.RemoveAt(0);
                }// end of while: breadth-first search of the tree
        }// end of Predict()

        // get the maximum weight
        public int GetMaxWeight() {
                Node root  = this.root;
                int max = -9999;
                for(byte i=0; i<branch; i++) {
                        if(root.children[i] != null) {
                                // Weights can be negative after InsertDiff, so the largest
                                // absolute weight is kept.
                                if(System.Math.Abs(root.children[i].weight) > max)
                                        max = System.Math.Abs(root.children[i].weight);
                        }
                }
                return max;
        }

        // get the total count of the tree
        public int GetTotalCount() {
                // This requires Insert to have run at least once, because root is null until then.
                Node root  = this.root;
                int total = 0;
                for(byte i=0; i<branch; i++) {
                        if(root.children[i] != null)
                                total += root.children[i].expected;
                }
                return total;
        }

        // get the max offset count for the nodes in the tree
        public int GetMaxOffsetCount() {
                Node root = this.root;
                int max = 0;
                for(byte i=0; i<branch; i++) {
                        if(root.children[i] != null)
                                if((Int32)root.children[i].offset.Count > max)
                                        max = root.children[i].offset.Count;   
                }
                return max;      
        }

        // get a node on a given path
        public Node GetNode(byte[] data) {
                Node temp = root;
                // A path longer than the tree is cut to depth. An invalid symbol or a missing
                // branch yields an empty placeholder node instead of null.
                int  size = data.GetLength(0);
                byte d = 0;
                if(size > depth)
                        size = depth;
                // move down the tree branches
                for(byte i=0; i<size; i++) {
                        if(temp != null) {
                                d = (byte) data[i];
                                if((d > 0) && (temp.children[d-1] != null))
                                          temp = temp.children[d-1];
                                  else
                                          return new Node(0,0,0);
                         }
                        else
                                 return new Node(0,0,0);
                }
                return temp;
        }
        
        // get the weight of a perticular node in the tree
        // the node is described by its path from the root of the tree
        public int GetWeight(int end_pos, byte[] data) {
                Node temp = this.root;

                for(int i=0;i<=end_pos;i++) {
                        // No depth check here, so end_pos must be less than both depth and
                        // data.Length.
                        if(temp.children[data[i]-1] != null)
                                temp = temp.children[data[i]-1];
                        else
                                return 0;   
                }
                return temp.weight;
        }
        public int GetWeight(byte[] data) {
                return GetWeight(data.GetLength(0)-1,data);
        }

        // get the number of leaves in the tree
        public int GetNumLeaves() {
                // This is the number of leaves in a full tree, not a count of the nodes that
                // actually exist.
                return (int)System.Math.Pow(branch,depth);
        }
        // traverse the tree in depth-wise order
        public void PrintDepthFirst() {
                Node temp = this.root;
                System.Collections.ArrayList nodes = new System.Collections.ArrayList();
                int i=0;
                bool done=false;

                do {
                        // Children are pushed in reverse order so that the lowest-numbered child
                        // is popped first from the stack end.
                        for(int j=branch-1;j>=0;j--) {
                                if(temp.children[j] != null) {
                                        nodes.Insert(i, temp.children[j]);
                                        i++;
                                }
                        }
                        // The root's children are expanded before this check, so an empty root
                        // ends the loop immediately. Because done is never set, this return is the
                        // only way out of the loop.
                        if(nodes.Count == 0)
                                return;
                        temp = (Node) nodes[i-1];
                        nodes.RemoveAt(i-1);
                        i--;
                }while(!done);
        }

        // traverse the tree in breadth-wise order
        public void PrintBreadthFirst() {
                Node temp;
                System.Collections.ArrayList printNodes = new System.Collections.ArrayList();
                printNodes.Insert(0, root);
                        
                while(printNodes.Count > 0) {
                        temp = (Node) printNodes[0];
                        for(int i=0;i<branch;i++) {
                                if(temp.children[i] != null) {
                                        printNodes.Insert(printNodes.Count, temp.children[i]);
                                }
                        }
                        printNodes.RemoveAt(0);
                }
        }// end of printBreadthFirst()
}// end of class Tree
}
